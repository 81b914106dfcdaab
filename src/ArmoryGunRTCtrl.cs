/*
 * Shows one display copy of a gun under one of four anchor transforms, and scales a set of tweens
 * in or out. ShowGun destroys the copy it spawned last, then picks an anchor from the prototype's
 * type. Within the middle type, the "Shotgun" prototype name gets its own anchor. It then spawns
 * the prefab, snaps it onto the anchor, turns off its firing controller and hands the runtime gun
 * to its visual controller if it has one. AnimationScale plays every tween either up to full scale
 * or down to zero.
 */
using UnityEngine;

public class ArmoryGunRTCtrl : MonoBehaviour
{
    public Transform heavyGunPos;
    public Transform mediumGunPos;
    public Transform shotgunGunPos;
    public Transform meeleGunPos;
    public TweenScale[] scaleTweens;

    GameObject gunObj;

    public void ShowGun( GunController.SpecificGun gun )
    {
        // This runs before the null check, so calling ShowGun with null just removes the shown
        // gun.
        if (gunObj != null)
        {
            Spawner.Destroy(gunObj);
        }

        if (gun == null)
        {
            return;
        }

        GunController.Prototype prototype = GunController.GetGunPrototype(gun);
        // If the type matches none of the cases below, the gun falls back to this component's own
        // transform.
        Transform point = transform;

        switch (prototype.type)
        {
            case GunController.Type.middle:
                
                if (gun.prototype == "Shotgun")
                {
                    point = shotgunGunPos;
                }
                else
                {
                    point = mediumGunPos;
                }
                break;

            case GunController.Type.sword:
            case GunController.Type.hand:
                point = meeleGunPos;
                break;

            case GunController.Type.heavy:
                point = heavyGunPos;
                break;
        }

        gunObj = Spawner.Spawn(prototype.prefab, point.position, point.rotation);
        // The local position, rotation and scale are reset after parenting, so the gun sits
        // exactly on the anchor whatever transform the prefab carries.
        gunObj.transform.parent = point;
        gunObj.transform.localPosition = Vector3.zero;
        gunObj.transform.localRotation = Quaternion.identity;
        gunObj.transform.localScale = Vector3.one;

        // disable gun controller
        FireCtrlBase fireCtrl = (FireCtrlBase)gunObj.GetComponent(typeof(FireCtrlBase));
        fireCtrl.enabled = false;

        //pickup runtime gun attributes
        GunVisualCtrl visual = gunObj.GetComponent<GunVisualCtrl>();
        // Only prefabs with a GunVisualCtrl get the runtime gun's attributes; any other prefab
        // shows as authored.
        if (visual != null)
        {
            visual.LoadGun(gun);
        }
    }

    public void AnimationScale(bool show)
    {
        for (int i = 0; i < scaleTweens.Length; ++i)
        {
            // To show, the tween runs from the current scale up to one. To hide, it is set from
            // zero to the current scale and played in reverse, so it shrinks from wherever it is
            // toward zero.
            if (show)
            {
                scaleTweens[i].enabled = true;
                scaleTweens[i].SetStartToCurrentValue();
                scaleTweens[i].to = Vector3.one;
                scaleTweens[i].PlayForward();
            }
            else
            {
                scaleTweens[i].enabled = true;
                scaleTweens[i].from = Vector3.zero;
                scaleTweens[i].SetEndToCurrentValue();
                scaleTweens[i].PlayReverse();
            }
        }
    }
}
