/*
 * Serializable choice of whether a damage modifier adds or multiplies.
 */
using System;

[Serializable]
public enum DamageModiferMode
{
    Add,
    Multiply,
}
