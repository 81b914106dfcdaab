/*
 * Builds a flat fan-shaped mesh, a circular sector lying in the XZ plane and centred on the
 * object's forward axis. Init adds its own MeshFilter, MeshRenderer and a semi-transparent
 * material; Draw(radius, angle) stores the shape and rebuilds the mesh. The color property reads
 * and writes that material, so Init must have run in Awake first.
 */
using UnityEngine;

public class Sector : MonoBehaviour
{
    /// <summary>
    /// The sector's opening in degrees, split evenly on both sides of forward.
    /// </summary>
    private float _angle = 90;
    private float _radius = 1;

    private MeshFilter meshFilter;
    private MeshRenderer meshRenderer;
    private Material mat;
    private Mesh mesh;

    private bool _init;

    void Awake()
    {
        if (!_init)
        {
            Init();
        }
    }

    public void Draw(float radius, float angle)
    {
        _radius = radius;
        _angle = angle;
        Draw();
    }

    public Color color
    {
        get
        {
            return mat.color;
        }
        set
        {
            mat.color = value;
        }
    } 

    void Init()
    {
        meshFilter = gameObject.AddComponent<MeshFilter>();
        meshRenderer = gameObject.AddComponent<MeshRenderer>();
        mat = new Material(Shader.Find("Transparent/Diffuse"));
        // The default tint is cyan at one-third opacity.
        mat.color = new Color(0f, 1f, 1f, 0.33f);
        meshRenderer.material = mat;
        // The filter's mesh is reused and rebuilt by Draw; a new one is assigned only if the
        // filter returns null.
        mesh = meshFilter.mesh;
        if (mesh == null)
        {
            mesh = new Mesh();
            meshFilter.mesh = mesh;
        }
    }


    /// <summary>
    /// Uses one centre vertex plus 40 rim vertices. The step is _angle/39, so rim vertex 1 sits at
    /// -_angle/2 and vertex 40 at +_angle/2; for 90 degrees the step is about 2.31 degrees. Each of
    /// the 39 triangles joins the centre with two neighbouring rim vertices.
    /// </summary>
    void Draw()
    {
        mesh.Clear();
        int total = 41;
        Vector3[] vertices = new Vector3[total];
        Vector2[] uv = new Vector2[total];
        int[] triangles = new int[total * 3];

        vertices[0] = Vector3.zero;
        uv[0] = new Vector2(.5f, .5f);

        float partsAngle = _angle / (total - 2);

        for (int i = 1; i < total; i++)
        {
            // Rotates forward around the up axis and then scales it to the radius, which keeps
            // every rim point at height 0.
            vertices[i] = Quaternion.AngleAxis(partsAngle * (i - 1) - _angle / 2f, Vector3.up) * Vector3.forward * _radius;

            float u = (vertices[i].x + 1f) * .5f;
            float v = (vertices[i].x + 1f) * .5f;
            uv[i] = new Vector2(u, v);
        }

        for (int t = 0; t + 2 < total; t++)
        {
            int index = t * 3;
            triangles[index] = 0;
            triangles[index + 1] = t + 1;
            triangles[index + 2] = t + 2;
        }


        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        mesh.Optimize();
    }

}
