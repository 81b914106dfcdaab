/*
 * A component with one inspector flag, playOffline, and no behaviour.
 */
using UnityEngine;

public class UserAvatar : MonoBehaviour
{
    public bool playOffline;
}
