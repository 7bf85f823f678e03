/*
 * Draws a horizontal bar from a row of tiled quads plus end-cap meshes, and animates its length
 * toward a value mapped from a numeric range. SetMaxAndMinValues fixes the value and scale ranges.
 * SetCurrentValue turns a value into a target scale and a speed. Update then moves the scale each
 * frame, rebuilds the centre mesh and places the right cap and the "bar end" transform. Start (or
 * an earlier SetupRenderer call) creates the cap children, material copies and meshes, and nothing
 * animates until that has set _setup. OnDestroy destroys the meshes and materials created here.
 */
using UnityEngine;
using System.Collections;

public class AnimatedProgressBar : MonoBehaviour {
	/// <summary>
	/// Raised on every SetCurrentValue call; the stop event is raised from Update once the animated
	/// scale reaches its target.
	/// </summary>
	private event System.Action _onStartMoving;
	private event System.Action _onStopMoving;

	public void AddOnMovingCallbacks(System.Action startCb, System.Action stopCb) {
		_onStartMoving += startCb;
		_onStopMoving  += stopCb;
	}

	public void RemoveOnMovingCallbacks(System.Action startCb, System.Action stopCb) {
		_onStartMoving -= startCb;
		_onStopMoving -= stopCb;
	}

	public bool 	   _leftIsRounded;
	public MeshFilter  _meshFilter;
	public MeshRenderer _meshRenderer;
	public Mesh 	   _mesh;
	public Transform   _t;
	public GameObject  _go;
	public tk2dSlicedSprite _bg;
	public bool 	   _setup;
	public float       _spriteWidth = 28.0f;
	public float 	   _spriteHeight = 14.0f;
	private float	   _barScaleSpeed;
	public float 	   _maxScale;
	public float 	   _minScale;
	public float 	   _bgScaleDifference;
	/// <summary>
	/// Derived in SetMaxAndMinValues as _maxScale minus _minScale, together with _valueDifference,
	/// and used by SetCurrentValue to map values linearly onto scales.
	/// </summary>
	private float 	   _scaleDifference;
	public double  	   _maxValue;
	public double  	   _minValue;
	private double 	   _valueDifference;
	public double 	   _currentValue;
	public float       _barScaleTimeTuningValue = 0.25f;
	public float       _bgMaxScale = 436.0f;
	public float       _bgMinScale = 20.0f;
	public float       _targetScale;
	public float 	   _currentScale;
	/// <summary>
	/// Unclamped animated scale, which can go below zero when _minScale is negative; _currentScale
	/// is its copy floored at 0 and is what the centre mesh is built from.
	/// </summary>
	public float 	   _currentScaleSmallerThanZero;
	public bool        _wasSmall;
	public bool		   _shouldUpdate;
	public bool		   _immediately;


	/// <summary>
	/// Must run before SetCurrentValue, because that method divides by _valueDifference and
	/// multiplies by _scaleDifference, both set here; it also snaps the target back to minValue.
	/// </summary>
	public void SetMaxAndMinValues(double minValue, double maxValue) {
		_maxValue = maxValue;
		_minValue = minValue;
		_valueDifference = maxValue - minValue;
		_scaleDifference = _maxScale - _minScale;
		_bgScaleDifference = _bgMaxScale - _bgMinScale;
		SetCurrentValue(minValue);
	}

	public void SetCurrentValue(double currentValue, bool immediately = false) {
		// Only the upper bound is clamped, so a value below _minValue gives a scale below
		// _minScale.
		_currentValue = System.Math.Min(currentValue, _maxValue);
		// Example: range 0..100, _minScale 0, _maxScale 10 and value 50 give (50-0)/100*10+0 = 5.
		_targetScale = (float)((_currentValue - _minValue) / _valueDifference) * _scaleDifference + _minScale;
		// The speed is the distance divided by the tuning time, so any change takes about
		// _barScaleTimeTuningValue seconds: from 0 to 5 with 0.25 gives 20 scale units per second.
		_barScaleSpeed = Mathf.Abs((_targetScale - _currentScale) / _barScaleTimeTuningValue);

		_shouldUpdate = true;
		_immediately = immediately;
		if(null != _onStartMoving) {
			_onStartMoving();
		}
		if(_immediately) {
			_currentScaleSmallerThanZero = _targetScale;
		}
	}

	public Transform 	_barEndT;
	public Mesh			_leftMesh;
	public Mesh			_rightMesh;
	public Transform	_leftT;
	public Transform	_rightT;
	public Material  	_rightMat;
	public Material		_defaultMat;
	public Material[]	_materials;
	/// <summary>
	/// Width factor of a cap at rest; negative scales shrink the caps from this width toward zero.
	/// </summary>
	private Vector3 	_sidesScale = new Vector3(0.2f, 1.0f, 1.0f);
	public int			_numRoundedCornerSections;
	public float		_cornerRadius;
	public Transform    _rightSideFXPrefab;
	private Transform	_rightSideFX;

	private void Update() {
		// Nothing moves until CreateMesh has set _setup, even if SetCurrentValue was already
		// called.
		if (_shouldUpdate && _setup) {
			if(_immediately) {
				_currentScaleSmallerThanZero = _targetScale;
			}
			else {
				_currentScaleSmallerThanZero = Mathf.MoveTowards(_currentScaleSmallerThanZero, _targetScale, _barScaleSpeed * Time.deltaTime);
			}

			if(_currentScaleSmallerThanZero >= 0)
				_currentScale = _currentScaleSmallerThanZero;
			else {
				_currentScale = 0;
			}

			CreateCenterMesh();
			// Shifts the right cap's texture by the fractional part of the scale, for example 0.4
			// at scale 3.4, which is also the texture fraction the last partial quad of the centre
			// mesh ends at.
			_rightMat.mainTextureOffset = new Vector2(_currentScale - Mathf.Floor(_currentScale), 1.0f);

			// Below zero, the caps themselves shrink; percentageDone is the share of the way to
			// _minScale, for example -0.3 / -1 = 0.3.
			if(_currentScaleSmallerThanZero < 0.0f) {
				_wasSmall = true;
				float percentageDone = _currentScaleSmallerThanZero / _minScale;
				_rightT.localPosition = Vector3.zero;

				_barEndT.localPosition = _rightT.localPosition;

				// With a rounded left cap, the first half shrinks the right cap at double rate,
				// and the second half, rescaled to 0..1, shrinks the left cap and slides it up and
				// left.
				if(!_leftIsRounded || percentageDone <= 0.5f) {
					_rightT.localScale = Vector3.Lerp(_sidesScale, new Vector3(0.0f, 1.0f, 1.0f), percentageDone * (_leftIsRounded ? 2.0f : 1.0f));
					_rightMat.mainTextureScale = new Vector2(_rightT.localScale.x, 1.0f);

					if(_leftIsRounded) {
						_leftT.localScale = new Vector3(1.0f, 1.0f, 1.0f);
						_leftT.localPosition = Vector3.zero;
					}
				}
				else {
					percentageDone = (percentageDone - 0.5f) * 2.0f;

					_rightT.localScale = Vector3.zero;
					_rightMat.mainTextureScale = new Vector2(1.0f, 1.0f);
					
					if(_leftIsRounded) {
						_leftT.localScale = Vector3.Lerp(new Vector3(1.0f, 1.0f, 1.0f), new Vector3(0.0f, 0.5f, 1.0f), percentageDone);
						_leftT.localPosition = Vector3.Lerp(new Vector3(0, 0.0f, 0.0f), new Vector3(-_cornerRadius * 0.75f, _cornerRadius * 0.5f, 0.0f),percentageDone);
					}
				}
			}
			else {
				// Runs once on coming back to zero or above, so the cap scales and texture scale
				// changed by the shrinking phase return to their resting values.
				if(_wasSmall) {
					_wasSmall = false;
					if(_leftIsRounded) {
						_leftT.localScale = _sidesScale;
						_leftT.localPosition = Vector3.zero;
						_rightT.localScale = _leftT.localScale;
					} else {
						_rightT.localScale = _sidesScale;
					}
					_rightMat.mainTextureScale = new Vector2(1.0f, 1.0f);
				}
				_rightT.localPosition = new Vector3(_currentScale * _spriteWidth, 0, 0);
				_barEndT.localPosition = _rightT.localPosition;
			}

			// MoveTowards returns the target exactly once within one step, so exact equality ends
			// the animation; the stop event is skipped when the bar ends at or past _maxScale.
			if(_currentScaleSmallerThanZero == _targetScale) {
				_shouldUpdate = false;
				if(null != _onStopMoving && _currentScale < _maxScale) {
					_onStopMoving();
				}
			}
		}
	}

	private void Start() {
		// Slot 0 holds the centre material, slot 1 the right cap's and slot 2 the left cap's, so
		// the third slot exists only for a rounded left side.
		if(_leftIsRounded)
			_materials = new Material[3];
		else
			_materials = new Material[2];

		if(!_setup) {
			SetupRenderer();
		}
		CreateCenterMesh();
	}

	/// <summary>
	/// Rebuilds the children from scratch: any existing cap or bar-end objects are destroyed first,
	/// then new ones are created, and CreateMesh ends by setting _setup so later calls return
	/// early.
	/// </summary>
	public void SetupRenderer() {
		if(_setup)
			return;
		_t = transform;
		_go = gameObject;
		if(_leftT){
			GameObject.DestroyImmediate(_leftT.gameObject);
		}
		if(_rightT){
			GameObject.DestroyImmediate(_rightT.gameObject);
		}
		if(_barEndT){
			GameObject.DestroyImmediate(_barEndT.gameObject);
		}
		
		GameObject g = new GameObject("bar end");
		_barEndT = g.transform;
		_barEndT.parent = _t;
		_barEndT.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		_barEndT.localPosition = Vector3.zero;

		// The renderer's material is copied so texture settings and per-cap copies can change
		// without touching the shared asset.
		_defaultMat = new Material(_meshRenderer.sharedMaterial);
		if(_defaultMat.mainTexture != null)
			_defaultMat.mainTexture.wrapMode = TextureWrapMode.Repeat;
		_defaultMat.hideFlags = HideFlags.DontSave;
		_defaultMat.mainTextureScale = new Vector2(1.0f, 1.0f);

		if(_leftIsRounded) {
			g = MakeCorner("left", new Material(_defaultMat));
			g.layer = Layers.uiLayer;
			_leftMesh = g.GetComponent<MeshFilter>().sharedMesh;
			_leftT = g.transform;
			_leftT.localScale = _sidesScale;
			if(g.GetComponent<Renderer>().sharedMaterial.mainTexture != null)
				g.GetComponent<Renderer>().sharedMaterial.mainTexture.wrapMode = TextureWrapMode.Repeat;
			_materials[2] = g.GetComponent<Renderer>().sharedMaterial;
		}
		g = MakeCorner("right", new Material(_defaultMat));
		g.layer = Layers.uiLayer;
		_rightMesh = g.GetComponent<MeshFilter>().sharedMesh;
		_rightT = g.transform;
		_rightT.localScale = _sidesScale;
		_rightMat = g.GetComponent<Renderer>().sharedMaterial;
		if(_rightMat.mainTexture != null)
			_rightMat.mainTexture.wrapMode = TextureWrapMode.Repeat;
		_materials[1] = g.GetComponent<Renderer>().sharedMaterial;

		_mesh = new Mesh();
		_mesh.name = "animated progres bar mesh";
		_mesh.hideFlags = HideFlags.DontSave;
		_meshFilter = GetComponent<MeshFilter>();
		_meshFilter.sharedMesh = _mesh;

		_meshRenderer = GetComponent<MeshRenderer>();
		_meshRenderer.sharedMaterial = _defaultMat;
		_materials[0] = _meshRenderer.sharedMaterial;

		// A callback stored before setup receives the bar-end transform, and it is cleared so it
		// runs at most once.
		if(null != _onTransformCreateCallback) {
			_onTransformCreateCallback(_barEndT);
			_onTransformCreateCallback = null;
		}

		CreateMesh();
		UpdateUv();
		InitShader();
		StartCoroutine(InitFX());
	}

	System.Action<Transform> _onTransformCreateCallback;
	/// <summary>
	/// If the right cap already exists, the callback gets it at once; otherwise it is stored,
	/// replacing any earlier one, for SetupRenderer.
	/// </summary>
	public void AddOnTransformCreateCallback(System.Action<Transform> cb) {
		if(null != _rightT)
			cb(_rightT);
		else
			_onTransformCreateCallback = cb;
	}

	private GameObject MakeCorner(string side, Material mat) {
		mat.hideFlags = HideFlags.DontSave;
		GameObject t = new GameObject(side + " side");
		MeshFilter mf = t.AddComponent<MeshFilter>();
		MeshRenderer mr = t.AddComponent<MeshRenderer>();
		mr.sharedMaterial = mat;
		mf.mesh = new Mesh();
		mf.mesh.name = "animated progress bar mesh corner";
		mf.mesh.hideFlags = HideFlags.DontSave;
		t.transform.parent = _t;
		t.transform.localPosition = Vector3.zero;
		t.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		
		return t;
	}

	private void UpdateUv() {
		int index = -1;
		// The UVs follow the vertex order of CreateMesh: centre, top point, then one per arc
		// section.
		Vector2[] uvs = new Vector2[2 + _numRoundedCornerSections];

		float wPercentage = _cornerRadius / _spriteWidth;
		uvs[++index] = new Vector3(0,   0.5f, 0);
		uvs[++index] = new Vector3(0,   1,    0);

		float startAngle = Mathf.PI * 0.5f;
		float angleStep	 = Mathf.PI / -_numRoundedCornerSections;

		for(int i = 0; i < _numRoundedCornerSections; i++) {
			float x = Mathf.Cos(startAngle + angleStep * (i + 1)) * wPercentage;
			float y = Mathf.Sin(startAngle + angleStep * (i + 1));
			// Maps sine from -1..1 to a v of 0..1, so the arc spans the texture height while u is
			// the cosine scaled by radius over sprite width.
			y = (y + 1) / 2;
			uvs[++index] = new Vector3(x, y, 0);
		}
		_rightMesh.uv = uvs;
		// The left cap mirrors the right one, so its u values are negated; the repeat wrap mode
		// set in SetupRenderer makes negative u sample the texture.
		if(_leftIsRounded) {
			for(int i = 0; i < uvs.Length; i++) {
				uvs[i] = new Vector2(-uvs[i].x, uvs[i].y);
			}
			_leftMesh.uv = uvs;
		}
	}

	private void InitShader() {
	}

	/// <summary>
	/// Waits three seconds, then spawns the optional effect once as a child of the right cap and
	/// starts its first particle system.
	/// </summary>
	IEnumerator InitFX() {
		yield return new WaitForSeconds(3.0f);

		if(null != _rightSideFXPrefab && null == _rightSideFX) {
			_rightSideFX = Instantiate(_rightSideFXPrefab, _rightT.position, Quaternion.identity) as Transform;
			_rightSideFX.parent = _rightT;
			_rightSideFX.localScale = Vector3.one;
			ParticleSystem ps = _rightSideFX.GetComponentInChildren<ParticleSystem>();
			if(null != ps) {
				ps.Play();
			}
		}
	}

	public void CreateCenterMesh() {

		// assuming sprite is 14 pixels high

		int centerMeshCount 				= Mathf.CeilToInt(_currentScale);
		float lastMeshTillDivisionCutoff 	= _currentScale - (centerMeshCount - 1);


		Vector3[] 	newVertices = new Vector3[4 * centerMeshCount];
		float 		x = 0;
		for(int i = 0 ; i < centerMeshCount; i++) {
			float spriteWidthPercentage = _spriteWidth;


			if(i == centerMeshCount - 1) {
				spriteWidthPercentage = spriteWidthPercentage * lastMeshTillDivisionCutoff;
			}
			newVertices[i * 4]   	  = new Vector3(x, 							0, 					0);
			newVertices[i * 4 + 1]    = new Vector3(x + spriteWidthPercentage, 	0, 					0);
			newVertices[i * 4 + 2]    = new Vector3(x, 	 						_spriteHeight,		0);
			newVertices[i * 4 + 3]    = new Vector3(x + spriteWidthPercentage, 	_spriteHeight, 		0);
			x += spriteWidthPercentage;
		}



		// Each quad gets two triangles, (0,3,1) and (2,3,0), from its four corners.
		int[] newTriangles = new int[centerMeshCount * 6]; 
		for(int i = 0; i < centerMeshCount; i++){
			newTriangles[i * 6]     = (i * 4);
			newTriangles[i * 6 + 1] = (i * 4)+3;
			newTriangles[i * 6 + 2] = (i * 4)+1;
			newTriangles[i * 6 + 3] = (i * 4)+2;
			newTriangles[i * 6 + 4] = (i * 4)+3;
			newTriangles[i * 6 + 5] = (i * 4);
		}

		// uv
		Vector2[] 	newUV = new Vector2[4 * centerMeshCount]; 
		for(int i = 0 ; i < centerMeshCount; i++) {
			// The last quad's u ends at the same fraction as its width, so the texture is cut off
			// rather than stretched.
			if(i == centerMeshCount -1) {
				newUV[i * 4] 	  = new Vector2(0, 	0);
				newUV[i * 4 +  1] = new Vector2(lastMeshTillDivisionCutoff,	0);
				newUV[i * 4 +  2] = new Vector2(0, 		1);
				newUV[i * 4 +  3] = new Vector2(lastMeshTillDivisionCutoff, 	1);
			}
			else {
				newUV[i * 4]   		= new Vector2(0, 0);
				newUV[i * 4 + 1] 	= new Vector2(1, 0);
				newUV[i * 4 + 2] 	= new Vector2(0, 1);
				newUV[i * 4 + 3] 	= new Vector2(1, 1);
			}
		}

		_mesh.Clear();
		_mesh.vertices = newVertices;
		_mesh.triangles = newTriangles;
		_mesh.uv = newUV;
	}

	public void CreateMesh() {
		// Setting _setup here is what lets Update start animating.
		_setup = true;
		CreateCenterMesh();

		// The radius is half the height, so each cap is a half disc centred at mid-height (7 for a
		// height of 14).
		_cornerRadius = _spriteHeight / 2.0f;
		int vertexCount = 2 + _numRoundedCornerSections;
		Vector3[] 	leftVertices = null;
		if(_leftIsRounded)
			leftVertices = new Vector3[vertexCount];
		Vector3[] 	rightVertices = new Vector3[vertexCount];
		int[]		newTriangles = new int[_numRoundedCornerSections * 6];
		int c 			= -1;
		int triangleIndex 	= -1;

		// center point
		if(_leftIsRounded) {
			leftVertices[++c] =  new Vector3(0, _spriteHeight / 2.0f, 0);
			rightVertices[c]  =  leftVertices[c];
		}
		else {
			rightVertices[++c]  =  new Vector3(0, _spriteHeight / 2.0f, 0);
		}

		int center = c;

		Vector3 centerPoint = rightVertices[c];

		// add corners, starting with third at spriteheight
		if(_leftIsRounded) {
			leftVertices[++c] =  new Vector3(0, 			_spriteHeight, 0);
			rightVertices[c]  =  leftVertices[c];
		}
		else{
			rightVertices[++c]  =  new Vector3(0, 			_spriteHeight, 0);
		}

		int thirdCornerIndex 	= c;
		int prevStep 			= thirdCornerIndex;
		float startAngle 		= Mathf.PI * 0.5f;
		// Negative steps walk the arc from the top (π/2) down to the bottom (-π/2) in
		// _numRoundedCornerSections pieces; with 4 sections the step is -π/4.
		float angleStep			= Mathf.PI / -_numRoundedCornerSections;

		for(int i = 0; i < _numRoundedCornerSections; i++) {
			float x = Mathf.Cos(startAngle + angleStep * (i + 1)) * _cornerRadius;
			float y = Mathf.Sin(startAngle + angleStep * (i + 1)) * _cornerRadius;

		

			if(_leftIsRounded) {
				leftVertices[++c]  = new Vector3(-x, y, 0) + centerPoint;
				rightVertices[c]   = new Vector3(x, y, 0)  + centerPoint;
			}
			else {
				rightVertices[++c]   = new Vector3(x, y, 0) + centerPoint;
			}
			// Each arc point forms a fan triangle with the centre vertex and the previous point,
			// and both caps share these indices.
			newTriangles[++triangleIndex] 	  = c;
			newTriangles[++triangleIndex] 	  = center;
			newTriangles[++triangleIndex] 	  = prevStep;
			
			prevStep 			 	  = c;
		}		


		if(_leftIsRounded) {
			_leftMesh.vertices 	= leftVertices;
			_leftMesh.triangles = newTriangles;
		}
		_rightMesh.vertices		= rightVertices;
		_rightMesh.triangles 	= newTriangles;
	}

	/// <summary>
	/// Releases the meshes and material copies created in SetupRenderer so they do not outlive the
	/// bar.
	/// </summary>
	private void OnDestroy() {
		if(null != _materials) {
			for(int i = 0; i < _materials.Length; i++) {
				if(null != _materials[i]) {
					Destroy(_materials[i]);
					_materials[i] = null;
				}
			}
			_materials = null;
		}
		if(null != _defaultMat) {
			Destroy(_defaultMat);
			_defaultMat = null;
		}
		if(null != _mesh) {
			Destroy(_mesh);
			_mesh = null;
		}
		if(null != _leftMesh) {
			Destroy(_leftMesh);
			_leftMesh = null;
		}
		if(null != _rightMesh) {
			Destroy(_rightMesh);
			_rightMesh = null;
		}
	}


	public void SetBarAnimation(float t) {
		// Pushes the same shader time to the centre and cap materials; every slot of _materials
		// must hold a material by then.
		for(int i = 0; i < _materials.Length; i++) {
			_materials[i].SetFloat("_CurrentTime", t);
		}
	}
}
