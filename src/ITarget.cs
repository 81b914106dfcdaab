/// <summary>
/// Targetable entity with a team, a settable group, and checks for damage and targeting permission.
/// </summary>
public interface ITarget
{
    GroupCtrl.Group group
    {
        get; set;
    }

    int teamId
    {
        get;
    }

    bool CanDamageFrom(ITarget group);

    bool CanTargetingFrom(ITarget group);
}
