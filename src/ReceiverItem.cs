/*
 * Sends a named message to a target object after a delay. If the target is gone, it logs a warning
 * that names the sender object and its type instead.
 */
using System.Collections;
using UnityEngine;

public class ReceiverItem
{
    public GameObject receiver;
    public float delay;
    public string action = "OnSignal";

    public IEnumerable SendWithDelay(MonoBehaviour sender)
    {
        yield return new WaitForSeconds(delay);
        if (receiver)
        {
            receiver.SendMessage(action);
        }
        else
        {
            Debug.LogWarning("No receiver of signal \"" + action + "\" on object " + sender.name + " (" + sender.GetType().Name + ")", sender);
        }
    }
}
