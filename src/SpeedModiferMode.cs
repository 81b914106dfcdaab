using System;

/// <summary>
/// Twin of DamageModiferMode for speed modifiers: Add 0 and Multiply 1.
/// </summary>
[Serializable]
public enum SpeedModiferMode
{
	Add,
	Multiply,
}
