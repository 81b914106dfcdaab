/*
 * Holds the SoundsChannel for a player's gun sounds and has no behavior.
 */
using UnityEngine;

public class PlayerSoundsController : MonoBehaviour
{
    public SoundsChannel gunsChannel;
}
