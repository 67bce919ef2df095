// Stand-in for Unity: rendering components as plain data holders (no renderer), and Camera with real projection math.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Shader : Object
	{
		/// <summary>
		/// Always returns a new shader carrying the given name, even when no shader has that name;
		/// Unity's Shader.Find returns null when it finds no shader of that name.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> properties = new Dictionary<string, object>();
		public Color color = Color.white;
		public Texture mainTexture;
		public int renderQueue = 2000;
		/// <summary>
		/// The shader argument is ignored and the material keeps no shader, whereas a Unity
		/// material is created to use the shader it is given.
		/// </summary>
		public Material(Shader shader) { }
		public void SetFloat(string n, float v) { properties[n] = v; }
		public void SetVector(string n, Vector4 v) { properties[n] = v; }
	}

	/// <summary>Per-renderer material overrides.</summary>
	public class MaterialPropertyBlock
	{
		internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public void SetTexture(string n, Texture t) { values[n] = t; }
		public void SetColor(string n, Color c) { values[n] = c; }
		public Color GetColor(string n) { return values.TryGetValue(n, out var v) && v is Color c ? c : Color.clear; }
	}

	public class Renderer : Component
	{
		Material[] shared = new Material[] { new Material((Shader)null) };
		readonly MaterialPropertyBlock property_block = new MaterialPropertyBlock();
		public bool enabled = true;
		public bool receiveShadows = true;
		public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
		/// <summary>Copies this renderer's overrides into block (Unity replaces the block's contents).</summary>
		public void GetPropertyBlock(MaterialPropertyBlock block)
		{
			block.values.Clear();
			foreach (var p in property_block.values) block.values[p.Key] = p.Value;
		}
		public void SetPropertyBlock(MaterialPropertyBlock block)
		{
			property_block.values.Clear();
			if (block != null) foreach (var p in block.values) property_block.values[p.Key] = p.Value;
		}
		public int sortingOrder;
		/// <summary>
		/// Reading material returns the same object as sharedMaterial; in Unity, the first read of
		/// Renderer.material copies the shared material for this renderer, so changes to the copy
		/// reach no other renderer.
		/// </summary>
		public Material material { get { return shared.Length > 0 ? shared[0] : null; } set { shared = new[] { value }; } }
		public Material sharedMaterial { get { return material; } }
		public virtual Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
		public override Bounds bounds
		{
			get
			{
				if (sprite == null) return new Bounds(transform.position, Vector3.zero);
				Bounds b = sprite.bounds;
				return new Bounds(transform.TransformPoint(b.center), Vector3.Scale(b.size, transform.lossyScale));
			}
		}
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public int[] triangles = new int[0];
		public Vector2[] uv = new Vector2[0];
		public Vector3[] normals = new Vector3[0];
		public Bounds bounds;
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			Vector3 min = vertices[0], max = vertices[0];
			foreach (var v in vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
			bounds = new Bounds((min + max) / 2f, max - min);
		}
		/// <summary>
		/// Every normal is set to Vector3.back, whatever the triangles; Unity's RecalculateNormals
		/// computes each normal from the faces that share the vertex.
		/// </summary>
		public void RecalculateNormals() { normals = Enumerable.Repeat(Vector3.back, vertices.Length).ToArray(); }
		/// <summary>Meshes keep no tangents here (nothing shades them).</summary>
		public void RecalculateTangents() { }

		/// <summary>The built-in meshes: Unity's quad (4 vertices) and cube (24 vertices, 4 per face); other shapes are empty.</summary>
		internal static Mesh Primitive(PrimitiveType type)
		{
			var mesh = new Mesh { name = type.ToString() };
			Vector2[] face_uv = { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
			if (type == PrimitiveType.Quad)
			{
				mesh.vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0) };
				mesh.uv = face_uv;
				mesh.triangles = new[] { 0, 3, 1, 3, 0, 2 };
			}
			else if (type == PrimitiveType.Cube)
			{
				// x, y, z signs of the 24 corners, in Unity's order.
				string corners = "+-+ --+ +++ -++ ++- -+- +-- --- +++ -++ ++- -+- +-- +-+ --+ --- --+ -++ -+- --- +-- ++- +++ +-+";
				mesh.vertices = corners.Split(' ').Select(c => new Vector3(c[0] == '+' ? 0.5f : -0.5f, c[1] == '+' ? 0.5f : -0.5f, c[2] == '+' ? 0.5f : -0.5f)).ToArray();
				mesh.uv = Enumerable.Range(0, 24).Select(i => face_uv[i % 4]).ToArray();
				mesh.triangles = new[] { 0, 2, 3, 0, 3, 1, 8, 4, 5, 8, 5, 9, 10, 6, 7, 10, 7, 11, 12, 13, 14, 12, 14, 15, 16, 17, 18, 16, 18, 19, 20, 21, 22, 20, 22, 23 };
			}
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
			return mesh;
		}
	}
	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		[System.NonSerialized] Mesh own_mesh;
		/// <summary>As Unity: the first read gives this filter its own copy of the shared mesh.</summary>
		public Mesh mesh
		{
			get
			{
				if (own_mesh == null || own_mesh != sharedMesh)
				{
					own_mesh = sharedMesh == null ? new Mesh() : new Mesh { name = sharedMesh.name, vertices = (Vector3[])sharedMesh.vertices.Clone(), triangles = (int[])sharedMesh.triangles.Clone(), uv = (Vector2[])sharedMesh.uv.Clone(), normals = (Vector3[])sharedMesh.normals.Clone(), bounds = sharedMesh.bounds };
					sharedMesh = own_mesh;
				}
				return own_mesh;
			}
			set { sharedMesh = own_mesh = value; }
		}
	}
	public class MeshRenderer : Renderer
	{
		/// <summary>The world box around the mesh of this object's MeshFilter (as Unity: the mesh bounds' corners through the transform).</summary>
		public override Bounds bounds
		{
			get
			{
				var filter = GetComponent<MeshFilter>();
				if (filter == null || filter.sharedMesh == null || filter.sharedMesh.vertices.Length == 0) return base.bounds;
				Bounds local = filter.sharedMesh.bounds;
				var world = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
				for (int i = 0; i < 8; i++)
					world.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z)));
				return world;
			}
		}
	}

	public static class Graphics
	{
		/// <summary>Textures hold no pixels in the stand-in, so there is nothing to copy.</summary>
		public static void Blit(Texture source, RenderTexture dest, Material mat = null) { }
	}

	/// <summary>Editor-only drawing: nothing is drawn.</summary>
	public static class Gizmos
	{
		public static Color color = Color.white;
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}

	public class LineRenderer : Renderer
	{
		Vector3[] positions = new Vector3[2];
		public float startWidth = 1f, endWidth = 1f;
		public Color startColor = Color.white, endColor = Color.white;
		public int positionCount { get { return positions.Length; } set { System.Array.Resize(ref positions, value); } }
		public void SetPosition(int i, Vector3 p) { positions[i] = p; }
		public Vector3 GetPosition(int i) { return positions[i]; }
		public void SetPositions(Vector3[] ps) { positions = (Vector3[])ps.Clone(); }
	}
	public class TrailRenderer : Renderer
	{
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum TextAlignment { Left, Center, Right }
	[RequireComponent(typeof(MeshRenderer))]
	public class TextMesh : Component
	{
		public string text = "";
		public Color color = Color.white;
		public int fontSize;
		public FontStyle fontStyle;
		public float characterSize = 1f, lineSpacing = 1f;
		public TextAnchor anchor;
		public TextAlignment alignment;
		public Font font;
	}
	public class Font : Object
	{
		public Font(string name) { this.name = name; }
		/// <summary>Metrics of a plain monospace font: each glyph advances half the font size.</summary>
		public int lineHeight { get { return 16; } }
		public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal) { }
		/// <summary>
		/// Reports every character as found and gives only an advance of half the size, at least 1
		/// (size 0 counts as 14, so 7; size 20 gives 10); Unity returns false for a character that
		/// is not in the font texture, and the empty RequestCharactersInTexture above never adds
		/// one.
		/// </summary>
		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size = 0, FontStyle style = FontStyle.Normal)
		{
			info = new CharacterInfo { advance = Mathf.Max(1, (size == 0 ? 14 : size) / 2) };
			return true;
		}
	}
	public struct CharacterInfo { public int advance; }

	public class Camera : Behaviour
	{
		public bool orthographic;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f, farClipPlane = 1000f;
		public Rect rect = new Rect(0, 0, 1, 1);

		public static Camera main
		{
			get
			{
				foreach (var go in StandIn.Loop.LiveGameObjects())
					if (go.activeInHierarchy && go.tag == "MainCamera") { var c = go.GetComponent<Camera>(); if (c != null && c.enabled) return c; }
				return null;
			}
		}
		public int pixelWidth { get { return (int)(Screen.width * rect.width); } }
		public int pixelHeight { get { return (int)(Screen.height * rect.height); } }
		public float aspect { get { return (float)pixelWidth / pixelHeight; } }

		public Matrix4x4 projectionMatrix
		{
			get { return orthographic ? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane) : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane); }
		}
		/// <summary>World to camera space (camera looks down -z in this space, as Unity's).</summary>
		public Matrix4x4 worldToCameraMatrix
		{
			get { return Matrix4x4.Scale(new Vector3(1, 1, -1)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
		}

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 cam = worldToCameraMatrix.MultiplyPoint(p);
			Vector4 clip = projectionMatrix * new Vector4(cam.x, cam.y, cam.z, 1f);
			float w = clip.w == 0f ? 1f : clip.w;
			return new Vector3(clip.x / w * 0.5f + 0.5f, clip.y / w * 0.5f + 0.5f, -cam.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 v = WorldToViewportPoint(p);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			Vector3 ndc = new Vector3(v.x * 2f - 1f, v.y * 2f - 1f, 0f);
			Vector3 cam;
			if (orthographic) cam = new Vector3(ndc.x * orthographicSize * aspect, ndc.y * orthographicSize, -v.z);
			else
			{
				float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * v.z;
				cam = new Vector3(ndc.x * h * aspect, ndc.y * h, -v.z);
			}
			return worldToCameraMatrix.inverse.MultiplyPoint(cam);
		}
		/// <summary>
		/// Screen points are scaled by the pixel size from the screen's corner, and rect.x and
		/// rect.y play no part; Unity measures screen points from the origin of the camera's
		/// pixelRect.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z)); }
		public Ray ViewportPointToRay(Vector3 v)
		{
			Vector3 near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
			Vector3 far = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane + 1f));
			return new Ray(near, far - near);
		}
		public Ray ScreenPointToRay(Vector3 p) { return ViewportPointToRay(new Vector3(p.x / pixelWidth, p.y / pixelHeight, 0f)); }
	}
}
