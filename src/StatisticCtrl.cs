/*
 * Reports a crafted gun as a GameAnalytics design event whose name joins the gun's prototype and
 * its star count; any exception is logged rather than thrown.
 */
using GameAnalyticsSDK;
using UnityEngine;

public class StatisticCtrl : MonoBehaviour {



    static public void CraftedGun( GunController.SpecificGun gun )
    {
        try
        {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Armory:Crafted-" + gun.prototype + ":Stars-" + GunVisualCtrl.CalculateStars( gun ) );
        }
        catch (System.Exception ex)
        {
            Debug.LogError( ex );
        }
    }


}
