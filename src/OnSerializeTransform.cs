/// <summary>
/// Selects which transform parts are serialized, from a single part up to all of them.
/// </summary>
public enum OnSerializeTransform {
    OnlyPosition = 0,
    OnlyRotation = 1,
    OnlyScale = 2,
	PositionAndRotation = 3,
    All = 4       
}
