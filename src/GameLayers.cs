/// <summary>
/// Layer numbers the code tests by value.
/// </summary>
public enum GameLayers
{
	FOG_OF_WAR = 17,
}
