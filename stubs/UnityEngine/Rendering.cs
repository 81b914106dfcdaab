// Stand-in for Unity's rendering objects (engine not rebuilt): renderers, materials, shaders, textures, meshes,
// projectors, cameras (plain pinhole model) and quality settings, as state holders that keep what is set.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Shader : Object
	{
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public enum TextureWrapMode { Repeat, Clamp }

	public class Texture : Object
	{
		public int width, height;
		public TextureWrapMode wrapMode;
	}

	// Pixels are not kept: nothing reads them back.
	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public void SetPixel(int x, int y, Color color) { }
		public void Apply() { }
	}

	// Properties by name ("_Color" is `color`); texture offsets under the texture's name.
	public class Material : Object
	{
		public Shader shader;
		internal Renderer instancedBy;
		Dictionary<string, object> props = new Dictionary<string, object>();

		public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; props["_Color"] = Color.white; }
		public Material(Material source) { shader = source.shader; name = source.name; props = new Dictionary<string, object>(source.props); }

		public Color color { get { return (Color)props["_Color"]; } set { props["_Color"] = value; } }
		public bool HasProperty(string property) { return props.ContainsKey(property); }
		public void SetFloat(string property, float value) { props[property] = value; }
		public void SetTextureOffset(string property, Vector2 offset) { props[property + "_Offset"] = offset; }
		public Vector2 mainTextureOffset
		{
			get { object v; return props.TryGetValue("_MainTex_Offset", out v) ? (Vector2)v : Vector2.zero; }
			set { SetTextureOffset("_MainTex", value); }
		}
	}

	// Reading `material(s)` gives this renderer its own copies of the materials it was given (once), as Unity does;
	// a renderer with none gets a default one. `bounds` is what the host set, else a box of the transform's scale
	// at its position.
	public class Renderer : Component
	{
		public bool enabled = true;
		public string sortingLayerName = "Default";
		Material[] sharedMaterials = new Material[0];
		Bounds _bounds;
		bool boundsSet;

		public Bounds bounds
		{
			get { return boundsSet ? _bounds : new Bounds(transform.position, transform.lossyScale); }
			set { _bounds = value; boundsSet = true; }
		}
		public Material material
		{
			get { return materials[0]; }
			set { materials = new[] { value }; }
		}
		public Material[] materials
		{
			get
			{
				if (sharedMaterials.Length == 0) sharedMaterials = new[] { new Material(Shader.Find("Standard")) { name = "Default-Material" } };
				for (int i = 0; i < sharedMaterials.Length; i++)
				{
					var m = sharedMaterials[i];
					if (m != null && m.instancedBy != this) sharedMaterials[i] = new Material(m) { name = m.name + " (Instance)", instancedBy = this };
				}
				return sharedMaterials.ToArray();
			}
			set { sharedMaterials = value.ToArray(); }
		}
	}

	public class MeshRenderer : Renderer { }

	public class LineRenderer : Renderer
	{
		public Vector3[] positions = new Vector3[0];
		public void SetVertexCount(int count) { Array.Resize(ref positions, count); }
		public void SetPosition(int index, Vector3 position) { positions[index] = position; }
	}

	public class Projector : Behaviour { }

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public int[] triangles = new int[0];
		public Bounds bounds;
		public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; triangles = new int[0]; }
		public void RecalculateBounds()
		{
			var b = new Bounds(vertices.Length == 0 ? Vector3.zero : vertices[0], Vector3.zero);
			foreach (var v in vertices) b.Encapsulate(v);
			bounds = b;
		}
		// Normals are for lighting only; nothing here reads them.
		public void RecalculateNormals() { }
		public void Optimize() { }
	}

	public class MeshFilter : Component
	{
		Mesh _mesh;
		public Mesh mesh { get { return _mesh ?? (_mesh = new Mesh()); } set { _mesh = value; } }
	}

	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	// Pinhole camera at the transform looking down its forward over the whole screen (viewport 0..1).
	public class Camera : Behaviour
	{
		public float fieldOfView = 60, nearClipPlane = 0.3f, farClipPlane = 1000, orthographicSize = 5, depth;
		public bool orthographic;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;

		// The first enabled camera on an active object tagged "MainCamera".
		public static Camera main { get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")); } }
		public float aspect { get { return Screen.height == 0 ? 1f : (float)Screen.width / Screen.height; } }

		float HalfHeight(float distance) { return orthographic ? orthographicSize : distance * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 q = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float h = HalfHeight(q.z);
			if (h == 0) return new Vector3(0.5f, 0.5f, q.z);
			return new Vector3(q.x / (h * aspect) * 0.5f + 0.5f, q.y / h * 0.5f + 0.5f, q.z);
		}
		Vector3 ViewportToWorldPoint(Vector3 v)
		{
			float h = HalfHeight(v.z);
			var q = new Vector3((v.x - 0.5f) * 2f * h * aspect, (v.y - 0.5f) * 2f * h, v.z);
			return transform.position + transform.rotation * q;
		}
		public Vector3 ScreenToViewportPoint(Vector3 s) { return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z); }
		public Vector3 WorldToScreenPoint(Vector3 p) { Vector3 v = WorldToViewportPoint(p); return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z); }
		public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(ScreenToViewportPoint(s)); }
		// From the near plane through the screen point (along forward when orthographic).
		public Ray ScreenPointToRay(Vector3 s)
		{
			Vector3 v = ScreenToViewportPoint(s);
			Vector3 origin = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
			return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
		}
	}

	public static class QualitySettings
	{
		public static string[] names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		static int level = 3;
		public static int GetQualityLevel() { return level; }
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = Mathf.Clamp(index, 0, names.Length - 1); }
	}
}
