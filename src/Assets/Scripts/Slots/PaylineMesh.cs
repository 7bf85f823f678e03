/*
 * Draws the payline as one dynamic mesh. For each payline string, CreateMesh builds one quad per
 * segment between consecutive positions by placing a helper cube along the segment and reading
 * four of its vertices, then caches the result. ShowInARowMatchPayline either snaps the mesh to
 * the cached vertices or, when a line is already visible, starts a tween that Update interpolates
 * over _PAYLINE_CHANGE_ANIMATION_TIME. UVs and the material come from the "payline" sprite of a
 * tk2d collection looked up in Start.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class PaylineMesh : PaylineController
{
	public ParticleSystem _ps;
	public MeshFilter _psMeshFilter;
	
	public MeshFilter _meshFilter;
	public MeshRenderer _meshRenderer;
	public Mesh _mesh;
	
	public int _spriteId;
	public bool _setup;
	
	public Shader _shader;
	public Vector3 _scale;
	
	public GameObject _cubeHelper;
	/// <summary>
	/// CreateMesh rewrites this on each call. The index pattern depends only on segment count, so
	/// it fits any cached line with as many positions.
	/// </summary>
	public static int[] _tris;
	
	
	private Vector3[] _currentVerts;
	private Vector3[] _lastVerts;
	private Vector3[] _targetVerts;
	
	/// <summary>
	/// Keyed by payline._string and static, so every instance shares each line's built vertices.
	/// </summary>
	private static Dictionary<string, Vector3[]> _verts = new Dictionary<string, Vector3[]>();
	
	private float _totalTime;
	private float _runTime;
	
	public tk2dSpriteCollectionData _collection;
	protected tk2dSpriteCollectionData _collectionInst;
	public tk2dSpriteCollectionData _Collection
	{
		get
		{
			return _collection;
		}
		set
		{
			_collection = value;
			_collectionInst = _collection.inst;
		}
	}
	
	private void InitInstance()
	{
		if (_collectionInst == null && _collection != null)
		{
			_collectionInst = _collection.inst;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		
		// Only an enabled component becomes the shared instance and hides the helper cube.
		if (enabled)
		{
			instance = this;
				
			_cubeHelper.SetActive(false);
		}
	}
	
	// Use this for initialization
	void Start()
	{
		_mesh = new Mesh();
		_mesh.name = "payline mesh name";
		_mesh.hideFlags = HideFlags.DontSave;
		
		_meshFilter.sharedMesh = _mesh;
		
		SetupRenderer();
	}
	
	void OnDestroy()
	{
		if (_mesh != null)
		{
			Destroy(_mesh);
			_mesh = null;
		}
	}
	
	protected override void CreatePayline(PaylineSymbolPositions payline)
	{
		// Builds each line's vertices only once.
		if (!_verts.ContainsKey(payline._string))
		{
			CreateMesh(payline);
		}
	}
	
	protected override void ShowInARowMatchPayline(PaylineSymbolPositions payline, bool firstLoop, int index)
	{
		// Tween start values are taken from the mesh as it is now, so a change that interrupts
		// another begins from the partly moved line.
		if (_isPaylineShown)
		{
			_animatingVertChange = true;
			_totalTime = _PAYLINE_CHANGE_ANIMATION_TIME;
			_runTime = 0;
			_targetVerts = _verts[payline._string];
			_lastVerts = _mesh.vertices;
			_lastColor = color;
		}
		else
		{
			// Vertices go in before triangles and color, since the triangle indices and the color
			// setter's array length both depend on the vertex count.
			_mesh.vertices = _verts[payline._string];
			_mesh.triangles = _tris;
			color = _targetColor;
			_currentVerts = _mesh.vertices;
			
		}
		
		ShowPayline();
		
		//Hack to make highlight show
		if (_mesh.uv == null || _mesh.uv.Length == 0)
		{
			UpdateUv(payline);
			InitShader();
		}
	}
	
	protected override void ShowScatterMatchPayline(PaylineSymbolPositions payline)
	{
	}
	
	public void SetupRenderer()
	{
		_setup = true;
		
		InitInstance();
		// Needs _collection set in the inspector so InitInstance can fetch its instance.
		_spriteId = _collectionInst.GetSpriteIdByName("payline");
		
		_scale = new Vector3(1f, 1f, 1f);
	}
	
	
	
	private void UpdateUv(PaylineSymbolPositions payline)
	{
		tk2dSpriteDefinition sprite = _Collection.inst.spriteDefinitions[_spriteId];

		Vector2[] uvs = new Vector2[_mesh.vertices.Length];
		// Writes four UVs per segment, in the same order CreateMesh writes each quad's vertices.
		for (int i = 0; i < payline._positions.Length - 1; ++i)
		{
			uvs[i * 4 + 0] = sprite.uvs[0];
			uvs[i * 4 + 1] = sprite.uvs[2];
			uvs[i * 4 + 2] = sprite.uvs[1];
			uvs[i * 4 + 3] = sprite.uvs[3];
		}
		_mesh.uv = uvs;
	}
	
	private void InitShader()
	{
		// Assigns the sprite's material only when it differs.
		if (GetComponent<Renderer>().sharedMaterial != _collectionInst.spriteDefinitions[_spriteId].materialInst)
		{
			GetComponent<Renderer>().material = _collectionInst.spriteDefinitions[_spriteId].materialInst;
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		if (_animatingVertChange)
		{
			_runTime += Time.deltaTime;

			for (int i = 0; i < _currentVerts.Length; ++i)
			{
				// Vector3.Lerp clamps its fraction at 1, so the last frame lands exactly on the
				// target. With 0.15 total and 0.05 elapsed, vertices are one third of the way.
				_currentVerts[i] = Vector3.Lerp(_lastVerts[i], _targetVerts[i], _runTime / _totalTime);

			}
			
			_mesh.vertices = _currentVerts;
			
			if (_runTime >= _totalTime)
			{
				_animatingVertChange = false;
			}
		}
	}
	
	/// <summary>
	/// The getter reads only the first vertex's color; the setter gives every vertex the same
	/// color.
	/// </summary>
	public Color color
	{
		get
		{
			return _mesh.colors[0];

		}
		set
		{
			Color[] colors = new Color[_mesh.vertices.Length];
			for (int i = 0; i < colors.Length; ++i)
			{
				colors[i] = value;
			}
			_mesh.colors = colors;
		}
	}
	
	protected override void HidePayline()
	{
		base.HidePayline();
		
		_meshRenderer.enabled = false;
	}
	
	protected override void ShowPayline()
	{
		_meshRenderer.enabled = true;
	}
	
	public void CreateMesh(PaylineSymbolPositions payline)
	{
		MeshFilter helperMesh = _cubeHelper.GetComponent<MeshFilter>();
		
		// Four points and six indices per segment: 5 positions give 4 segments, 16 points and 24
		// indices.
		Vector3[] points = new Vector3[(payline._positions.Length - 1) * 4];
		_tris = new int[(points.Length / 4) * 6];
		
		for (int i = 0; i < payline._positions.Length - 1; ++i)
		{
			Vector3 prev = payline._positions[i];
			Vector3 next = payline._positions[i + 1];
			
			float dis = Vector3.Distance(prev, next);
			
			_cubeHelper.transform.position = prev;
			_cubeHelper.transform.LookAt(next, Vector3.up);
			
			// Inner segments are lengthened by 2 so neighbours overlap at joints. The first
			// segment is pushed 2 forward along its direction and the last pulled 2 back, with no
			// extra length.
			float endMod = 2.0f;
			float offsetMod = 0f;
			
			
			//if it is the first or the last place that is shorter
			if (i == 0 || i == payline._positions.Length - 2)
			{
				endMod = 0f;
				
				if (i == 0)
					offsetMod = 2f;
				else
					offsetMod = -2f;
			}
			
			_cubeHelper.transform.localScale = new Vector3(_PAYLINE_WIDTH, _PAYLINE_WIDTH, dis + endMod);
			_cubeHelper.transform.Translate(0, 0, dis / 2f + offsetMod, Space.Self);
			
			// Four helper-cube vertices, moved into world space, form this segment's quad.
			points[(i * 4) + 0] = _cubeHelper.transform.TransformPoint(helperMesh.sharedMesh.vertices[23]);
			points[(i * 4) + 1] = _cubeHelper.transform.TransformPoint(helperMesh.sharedMesh.vertices[20]);
			points[(i * 4) + 2] = _cubeHelper.transform.TransformPoint(helperMesh.sharedMesh.vertices[21]);
			points[(i * 4) + 3] = _cubeHelper.transform.TransformPoint(helperMesh.sharedMesh.vertices[22]);
			
			// Each quad becomes triangles (0,3,1) and (2,3,0).
			_tris[(i *6) + 0] = (i * 4) + 0;
			_tris[(i *6) + 1] = (i * 4) + 3;
			_tris[(i *6) + 2] = (i * 4) + 1;
			
			_tris[(i *6) + 3] = (i * 4) + 2;
			_tris[(i *6) + 4] = (i * 4) + 3;
			_tris[(i *6) + 5] = (i * 4) + 0;
		}
		
		_verts[payline._string] = points;
	}
}
