/*
 * Forwards NGUI click, drag and press events from this object to eventReceiver through
 * SendMessage. Each message is tagged with the configured eventID and the sending object.
 */
using UnityEngine;

public class NGUIEventDispatcher : MonoBehaviour {
    public enum Events
    {
        HUD_SwitchGun,
        HUD_Ok,
        HUD_Num
    }

    public struct EventInfo
    {
        public Vector2 delta;
        public Events eventID;
        public bool pressed;
        public GameObject buttonObj;
    }

    public Events eventID = Events.HUD_SwitchGun;
    public GameObject eventReceiver;

    /// <summary>
    /// Reused for every message, so fields such as delta and pressed keep their last values in
    /// later messages.
    /// </summary>
    EventInfo eventInfo;

    /// <summary>
    /// Shared by all dispatchers: each press adds one and each release subtracts one. IsSmthPressed
    /// is therefore true while any press is unreleased.
    /// </summary>
    static int smthPressed = 0;
    
    private void OnClick()
    {
        eventInfo.eventID = eventID;
        eventInfo.buttonObj = gameObject;
        eventReceiver.SendMessage("NGUIOnClick", eventInfo);
    }

    private void OnDrag(Vector2 delta)
    {
        eventInfo.delta = delta;
        eventInfo.eventID = eventID;
        eventInfo.buttonObj = gameObject;
        eventReceiver.SendMessage("NGUIOnDrag", eventInfo);
    }

    public static bool IsSmthPressed() {
        return smthPressed != 0;
    }

    private void OnPress(bool isDown)
    {
        if (isDown) {
            ++smthPressed;
        }
        else {
            --smthPressed;
        }

        eventInfo.eventID = eventID;
        eventInfo.pressed = isDown;
        eventInfo.buttonObj = gameObject;
        eventReceiver.SendMessage("NGUIOnPress", eventInfo);
    }

}
