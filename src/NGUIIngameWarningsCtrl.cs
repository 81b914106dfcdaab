/*
 * Shows stacked text warnings under warningsPos. Each one fades out and is destroyed after its
 * time runs out, and the messages below slide up to close the gap. The static methods reach the
 * single instance stored in Awake. ShowMessageImp places each new message one widget height below
 * the last, and at the limit it cuts the oldest short with a quick fade. Update fades and removes
 * expired messages, rebuilds the stack's target positions, eases each message toward its target,
 * and releases predefined messages whose session time has passed, all timed on TimeCtrl.time.
 */
using UnityEngine;
using System.Collections.Generic;

public class NGUIIngameWarningsCtrl : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. Every static method goes through it, so it has to be assigned before they are
    /// called.
    /// </summary>
    protected static NGUIIngameWarningsCtrl This;
    public Transform warningsPos;

    public GameObject defaultMessagePrefab;

    public float fadeTime = 0.5f;
    public int maxMessagesCount = 3;


    protected List<WarningMessage> activeMessages = new List<WarningMessage>();

    [System.Serializable]
    public struct PredefinedMessage
    {
        public float sessionMessageTime;
        public float messageTime;
        public string text;
        public AudioClip clip;
    }

    public List<PredefinedMessage> predifinedMessages = new List<PredefinedMessage>();


    public static void RemovePredefinedMessages()
    {
        This.predifinedMessages.Clear();
    }

    public static void ShowMessage(string text, float time)
    {
        This.ShowMessageImp(text, time);
    }

	protected void ShowMessageImp(string text, float time)
	{
        if (activeMessages.Count >= maxMessagesCount)
        {
            // Expires enough of the oldest messages to make room. With a limit of 3 and 3 showing,
            // i runs only over 0, so the first one fades out over 0.175 s.
            for (int i = 0; i <= activeMessages.Count - maxMessagesCount; i++)
            {
                activeMessages[i].endTime = TimeCtrl.time;
                activeMessages[i].fadeTime = 0.175f;
            }
        }

	    WarningMessage newMessage = new WarningMessage();
        newMessage.obj = NGUITools.AddChild(warningsPos.gameObject, defaultMessagePrefab);
        newMessage.widget = newMessage.obj.GetComponentInChildren<UIWidget>();
        newMessage.label = newMessage.obj.GetComponentInChildren<UILabel>();
        newMessage.label.text = text;
        newMessage.endTime = TimeCtrl.time + time;
        // The target is one widget height below the previous message's target, while the start is
        // below that message's current position, so a new message appears next to the last one and
        // eases into its slot.
        newMessage.targetPos = FindPosTargetPos();
        newMessage.obj.transform.localPosition = FindPos();
        newMessage.fadeTime = fadeTime;
        activeMessages.Add(newMessage);
	}

    protected Vector3 FindPosTargetPos()
    {
        if (activeMessages.Count <= 0)
            return Vector3.zero;
        // With widgets 40 high, the targets run 0, -40, -80 down the stack.
        return activeMessages[activeMessages.Count - 1].targetPos - new Vector3(0f, activeMessages[activeMessages.Count - 1].widget.height);

    }

    protected Vector3 FindPos()
	{
        if (activeMessages.Count <= 0)
            return Vector3.zero;
        return activeMessages[activeMessages.Count - 1].obj.transform.localPosition - new Vector3(0f, activeMessages[activeMessages.Count - 1].widget.height);
	}

    void Awake()
    {
        This = this;
    }

    public static void Clear()
    {
        for (int i = 0; i < This.activeMessages.Count; i++)
        {
            Destroy(This.activeMessages[i].obj);
            This.activeMessages.RemoveAt(i);
            i--;
        }
    }

    void Update()
    {
        for (int i = 0; i < activeMessages.Count; i++)
        {
            float timeToFade = TimeCtrl.time - activeMessages[i].endTime;
            if (timeToFade < 0)
                continue;
            // Alpha falls linearly from 1 to 0 over fadeTime after endTime: with fadeTime 0.5, a
            // message 0.25 s past its end shows alpha 0.5.
            if (timeToFade <= activeMessages[i].fadeTime)
            {
                activeMessages[i].widget.alpha = 1f - timeToFade/activeMessages[i].fadeTime;
            }
            else
            {
                // After a removal, i-- keeps the loop on the shifted next item. Every remaining
                // target is then rebuilt from zero downward, which closes the gap.
                Destroy(activeMessages[i].obj);
                activeMessages.RemoveAt(i);
                i--;
                for (int j = 0; j < activeMessages.Count; j++)
                {
                    if (j > 0)
                        activeMessages[j].targetPos = activeMessages[j - 1].targetPos - new Vector3(0f, activeMessages[j - 1].widget.height);
                    else
                        activeMessages[j].targetPos = Vector3.zero;
                }
            }
        }

        foreach (var activeMessage in activeMessages)
        {
            if (activeMessage.targetPos != activeMessage.obj.transform.localPosition)
            {
                // SmoothDamp eases each message in over about 0.2 s at no more than 150 units per
                // second. It keeps each message's own velocity from frame to frame.
                activeMessage.obj.transform.localPosition = Vector3.SmoothDamp(activeMessage.obj.transform.localPosition,
                                                                     activeMessage.targetPos, ref activeMessage.curentVelocity, 0.2f, 150f);
            }
        }

        for (int i = 0; i < predifinedMessages.Count; i++)
        {
            // Each predefined message fires once: it is shown, its clip plays on the commentator
            // channel, and it is removed from the list.
            if (predifinedMessages[i].sessionMessageTime <= TimeCtrl.time)
            {
                ShowMessage(predifinedMessages[i].text, predifinedMessages[i].messageTime);
                GuiSoundsController.PlayClip(predifinedMessages[i].clip,  GuiSoundsController.Chanel.SpeechCommentator, false, false);
                predifinedMessages.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Per-message state. Because it is a class, the entries taken from the list or the foreach can
    /// be changed in place, which the field writes and the ref to curentVelocity rely on.
    /// </summary>
    protected class WarningMessage
    {
        public GameObject obj;
        public UIWidget widget;
        public UILabel label;
        public float endTime;
        public Vector3 targetPos;
        public Vector3 curentVelocity = Vector3.zero;
        public float fadeTime = 0.1f;
    }
}
