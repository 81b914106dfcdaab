/// <summary>
/// Contract for components that take a player id, defaulting to 0, to set up leveling.
/// </summary>
public interface ILevelingContainer
{
    void InitLeveling(int playerId = 0);
}
