/*
 * Declares only a static This field of its own type, with no other members.
 */
using UnityEngine;

public class NGUIHUDStates {
    public static NGUIHUDStates This;
}
