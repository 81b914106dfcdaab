/// <summary>
/// Selects which rigidbody velocities are serialized: linear, angular or both.
/// </summary>
public enum OnSerializeRigidBody {
	OnlyVelocity = 0,
    OnlyAngularVelocity = 1,
    All = 2
}
