/// <summary>
/// Contract for fog-of-war vision shapes that can be assigned a team.
/// </summary>
internal interface IFogOfWarShapeVision
{
    void SetTeam(int team);
}
