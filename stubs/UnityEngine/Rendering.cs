// Part of the plain stand-in of the Unity engine: renderers, cameras, lights and canvases (nothing is drawn; values are kept).
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Stands in for Unity's rendering components by keeping their settings. Only bounds, material
	/// and mesh copies and camera projections are computed, from transforms and the host's screen
	/// size.
	/// </summary>
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
	public enum LightType { Spot, Directional, Point, Area }
	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material[] m_Materials;
		bool _instanced;
		public int sortingOrder;
		public string sortingLayerName = "Default";
		public int lightmapIndex = -1;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

		// Every renderer has a material, as in a built scene; reading .material makes it this renderer's own copy.
		public Material sharedMaterial
		{
			get { return sharedMaterials[0]; }
			set { m_Materials = new[] { value }; _instanced = false; }
		}
		public Material[] sharedMaterials
		{
			get { if (m_Materials == null || m_Materials.Length == 0) m_Materials = new[] { new Material { name = "Default-Material" } }; return m_Materials; }
			set { m_Materials = value; _instanced = false; }
		}
		public Material material { get { return materials[0]; } set { sharedMaterial = value; _instanced = true; } }
		public Material[] materials
		{
			get
			{
				if (!_instanced)
				{
					m_Materials = sharedMaterials.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
					_instanced = true;
				}
				return m_Materials;
			}
			set { m_Materials = value; _instanced = true; }
		}

		protected virtual Vector3 LocalSize { get { return Vector3.one; } }
		protected virtual Vector3 LocalCenter { get { return Vector3.zero; } }
		/// <summary>
		/// The local box is only scaled and moved, so a rotated object keeps its unrotated extents,
		/// unlike Unity, whose world bounds enclose the rotated shape.
		/// </summary>
		public Bounds bounds
		{
			get
			{
				var t = transform;
				var s = Vector3.Scale(LocalSize, t.lossyScale);
				return new Bounds(t.TransformPoint(LocalCenter), new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
			}
		}
	}

	public class MeshRenderer : Renderer
	{
		protected override Vector3 LocalSize { get { var f = GetComponent<MeshFilter>(); return f != null && f.sharedMesh != null ? f.sharedMesh.bounds.size : Vector3.one; } }
		protected override Vector3 LocalCenter { get { var f = GetComponent<MeshFilter>(); return f != null && f.sharedMesh != null ? f.sharedMesh.bounds.center : Vector3.zero; } }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
		public Vector2 size = Vector2.one;

		protected override Vector3 LocalSize { get { return sprite == null ? Vector3.zero : sprite.bounds.size; } }
		protected override Vector3 LocalCenter { get { return sprite == null ? Vector3.zero : sprite.bounds.center; } }
	}

	public class SpriteMask : Renderer
	{
		public Sprite sprite;
		public float alphaCutoff = 0.2f;
	}

	public class TrailRenderer : Renderer
	{
		public float time = 5f;
		public float startWidth = 1f;
		public float endWidth = 1f;
		public Color startColor = Color.white;
		public Color endColor = Color.white;
		public bool emitting = true;
	}

	public class MeshFilter : Component
	{
		[SerializeField] Mesh m_Mesh;
		bool _instanced;
		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; _instanced = false; } }
		public Mesh mesh
		{
			get
			{
				if (m_Mesh == null) { m_Mesh = new Mesh(); _instanced = true; }
				else if (!_instanced) { var m = m_Mesh; m_Mesh = new Mesh { name = m.name + " Instance", vertices = m.vertices, uv = m.uv, uv2 = m.uv2, colors = m.colors, colors32 = m.colors32, triangles = m.triangles, normals = m.normals, bounds = m.bounds }; _instanced = true; }
				return m_Mesh;
			}
			set { m_Mesh = value; _instanced = true; }
		}
	}

	// Projections use the camera's transform, orthographicSize or fieldOfView, rect and the host's screen size.
	public class Camera : Behaviour
	{
		/// <summary>
		/// Defaults to orthographic here, whereas a new Unity camera starts with perspective
		/// projection.
		/// </summary>
		public bool orthographic = true;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float depth;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.SolidColor;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		public Rect rect = new Rect(0, 0, 1, 1);
		public bool useOcclusionCulling = true;
		float? _aspect;

		public static Camera main
		{
			get
			{
				var all = allCameras;
				// With no camera tagged MainCamera this falls back to the lowest-depth active
				// camera, while Unity returns null.
				return all.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? all.FirstOrDefault();
			}
		}
		public static Camera[] allCameras { get { return FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled).OrderBy(c => c.depth).ToArray(); } }

		public Rect pixelRect
		{
			get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
			set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
		}
		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }
		public float aspect
		{
			get { return _aspect ?? (pixelRect.height > 0 ? pixelRect.width / pixelRect.height : 1f); }
			set { _aspect = value; }
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			var t = transform;
			var p = Quaternion.Inverse(t.rotation) * (position - t.position);
			float halfH = orthographic ? orthographicSize : p.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			if (halfH == 0f) halfH = 1e-6f;
			return new Vector3(p.x / (2f * halfH * aspect) + 0.5f, p.y / (2f * halfH) + 0.5f, p.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			var t = transform;
			float halfH = orthographic ? orthographicSize : position.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			var p = new Vector3((position.x - 0.5f) * 2f * halfH * aspect, (position.y - 0.5f) * 2f * halfH, position.z);
			return t.position + t.rotation * p;
		}
		public Vector3 ViewportToScreenPoint(Vector3 position) { var r = pixelRect; return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z); }
		public Vector3 ScreenToViewportPoint(Vector3 position) { var r = pixelRect; return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z); }
		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
	}

	public class Light : Behaviour
	{
		public LightType type = LightType.Point;
		public Color color = Color.white;
		public float intensity = 1f;
		public float range = 10f;
		public float spotAngle = 30f;
		public int cullingMask = -1;
	}

	public class Canvas : Behaviour
	{
		public RenderMode renderMode;
		public Camera worldCamera;
		public float planeDistance = 100f;
		public bool overrideSorting;
		public int sortingOrder;
		public string sortingLayerName = "Default";
		public float scaleFactor = 1f;
		public float referencePixelsPerUnit = 100f;
		public Canvas rootCanvas { get { Canvas c = this; for (var t = transform.parent; t != null; t = t.parent) { var o = t.GetComponent<Canvas>(); if (o != null) c = o; } return c; } }
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool interactable = true;
		public bool blocksRaycasts = true;
		public bool ignoreParentGroups;
	}
}
