/*
 * Every updateInterval seconds of scaled time, shows the Photon round-trip ping, colored green up
 * to 100, yellow from 101 to 300 and red above that.
 */
using UnityEngine;

public class HUDPING : MonoBehaviour
{
    public UILabel pingLabel;
    public float updateInterval = 0.5f;

    /// <summary>
    /// Starts at 0, so the first Update fills the label at once.
    /// </summary>
    protected float timeleft = 0;

    void Update()
    {
        timeleft -= Time.deltaTime;

        if (timeleft <= 0.0) 
        {
            int ping = PhotonNetwork.GetPing();

            var str = string.Format( "{0} PING", ping );

            pingLabel.text = str;

            if (ping > 300)
            {
                pingLabel.color = Color.red;
            }
            else if (ping > 100)
            {
                pingLabel.color = Color.yellow;
            }
            else
            {
                pingLabel.color = Color.green;
            }

            timeleft = updateInterval;
        }
    }
}
