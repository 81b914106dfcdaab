/*
 * Declares AlertInfo, which pairs an alert's owner object with its picture object.
 */
using UnityEngine;

public class NGUIAlertsIndicationController {
    public struct AlertInfo {
        public GameObject alertOwner;
        public GameObject alertPic;
    }
}
