/*
 * Keeps a static rolling log of the newest seven debug messages, each cut to 100 characters, and
 * shows it in the UILabel on this GameObject. Any code can add lines statically, and Update copies
 * the joined list into the label once a message has arrived.
 */
using UnityEngine;
using System.Collections.Generic;

public class NGUIPlayFabMonitor : MonoBehaviour
{
    const int MAX_MESSAGES = 7;
    UILabel label;
    static List<string> messages = new List<string>();
    
    static bool needUpdate = false;

    public static void AddDebugMessage(string newMessage)
    {
        if(newMessage.Length > 100)
        {
            newMessage = newMessage.Substring(0, 100);
        }

        messages.Add(newMessage);

        CutMessages();
        needUpdate = true;
    }

    void Start()
    {
        label = GetComponent<UILabel>();

        label.text = GetMessage();
    }
    
    void Update()
    {
        if(needUpdate)
        {
            label.text = GetMessage();
        }
    }

    static void CutMessages()
    {
        if(messages.Count > MAX_MESSAGES)
        {
            // With nine messages this removes the two oldest, at indexes 0 and 1.
            messages.RemoveRange(0, messages.Count - MAX_MESSAGES);
        }
    }

    static string GetMessage()
    {
        if(messages.Count == 0)
        {
            return string.Empty;
        }

        string text = messages[0] + "\n";
        for(int i = 1; i < messages.Count; i++)
        {
            text += messages[i] + "\n";
        }
        return text;
    }
}
