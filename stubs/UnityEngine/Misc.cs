// Stand-in for Unity's TextAsset (engine not rebuilt): a text asset whose text the host or a test gives.
namespace UnityEngine
{
	public class TextAsset : Object
	{
		public string text;
		public TextAsset(string text) { this.text = text; }
	}
}

// Named by a using directive in src/ (FogOfWarFader.cs); nothing from it is used.
namespace UnityEngine.SocialPlatforms { }
