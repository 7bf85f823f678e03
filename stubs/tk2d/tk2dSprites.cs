// Stand-in for 2D Toolkit (Unikron tk2d) sprites: sprite components keep their collection, sprite id, colour, scale and
// (sliced/tiled) dimensions and anchor; a sprite collection looks sprites up by name; nothing is drawn.
using System;
using UnityEngine;

[Serializable]
public class tk2dSpriteDefinition
{
	public string name;
	public Vector2[] uvs = new Vector2[0];
	public Vector3[] boundsData = new Vector3[0];
	public Material material;
	public Material materialInst;
}

public class tk2dSpriteCollectionData : MonoBehaviour
{
	public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];
	public bool premultipliedAlpha;

	/// <summary>
	/// This is always the collection itself here, while in 2D Toolkit it may resolve to a
	/// platform-specific collection.
	/// </summary>
	public tk2dSpriteCollectionData inst { get { return this; } }

	// The id of the sprite with that name. The art is not here, so a name the collection lacks gets a new
	// definition (full-texture uvs, unit bounds, the collection's material).
	public int GetSpriteIdByName(string name)
	{
		for (int i = 0; i < spriteDefinitions.Length; i++)
		{
			if (spriteDefinitions[i] != null && spriteDefinitions[i].name == name) return i;
		}
		Material mat = null;
		foreach (var d in spriteDefinitions) if (d != null && d.materialInst != null) { mat = d.materialInst; break; }
		if (mat == null) mat = new Material(Shader.Find("tk2d/BlendVertexColor")) { name = this.name };
		var def = new tk2dSpriteDefinition
		{
			name = name, material = mat, materialInst = mat,
			uvs = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) },
			boundsData = new[] { Vector3.zero, new Vector3(1, 1, 0) }
		};
		var defs = new tk2dSpriteDefinition[spriteDefinitions.Length + 1];
		spriteDefinitions.CopyTo(defs, 0);
		defs[defs.Length - 1] = def;
		spriteDefinitions = defs;
		return defs.Length - 1;
	}
}

public class tk2dResource : ScriptableObject
{
	public UnityEngine.Object objectReference;
}

public static class tk2dSystem
{
	public static string CurrentPlatform = "";
}

public class tk2dBaseSprite : MonoBehaviour
{
	public enum Anchor { LowerLeft, LowerCenter, LowerRight, MiddleLeft, MiddleCenter, MiddleRight, UpperLeft, UpperCenter, UpperRight }

	[SerializeField] protected tk2dSpriteCollectionData collection;
	[SerializeField] protected Color _color = Color.white;
	[SerializeField] protected Vector3 _scale = Vector3.one;
	[SerializeField] protected int _spriteId;

	// Set by callers that want the mesh's second uv channel filled.
	public bool SetUv2;

	public tk2dSpriteCollectionData Collection { get { return collection; } set { collection = value; } }
	public Color color { get { return _color; } set { _color = value; } }
	public Vector3 scale { get { return _scale; } set { _scale = value; } }
	public int spriteId { get { return _spriteId; } set { _spriteId = value; } }

	public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId) { collection = newCollection; _spriteId = newSpriteId; }
	public bool SetSprite(string spriteName)
	{
		if (collection == null) return false;
		_spriteId = collection.GetSpriteIdByName(spriteName);
		return true;
	}

	public tk2dSpriteDefinition GetCurrentSpriteDef()
	{
		if (collection == null || _spriteId < 0 || _spriteId >= collection.inst.spriteDefinitions.Length) return null;
		return collection.inst.spriteDefinitions[_spriteId];
	}

	// Local bounds: the sprite definition's bounds (center, size) times the scale.
	public virtual Bounds GetBounds()
	{
		var def = GetCurrentSpriteDef();
		if (def == null || def.boundsData == null || def.boundsData.Length < 2) return new Bounds(Vector3.zero, Vector3.zero);
		var s = _scale;
		return new Bounds(Vector3.Scale(def.boundsData[0], s), Vector3.Scale(def.boundsData[1], new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z))));
	}
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dSlicedSprite : tk2dBaseSprite
{
	[SerializeField] Vector2 _dimensions = new Vector2(50f, 50f);
	[SerializeField] Anchor _anchor = Anchor.LowerLeft;

	public Vector2 dimensions { get { return _dimensions; } set { _dimensions = value; } }
	public Anchor anchor { get { return _anchor; } set { _anchor = value; } }

	public override Bounds GetBounds() { return AnchoredBounds(_dimensions, _anchor, _scale); }

	internal static Bounds AnchoredBounds(Vector2 dim, Anchor anchor, Vector3 scale)
	{
		int a = (int)anchor;
		var size = new Vector3(dim.x * scale.x, dim.y * scale.y, 0f);
		var center = new Vector3(size.x * (0.5f - 0.5f * (a % 3)), size.y * (0.5f - 0.5f * (a / 3)), 0f);
		return new Bounds(center, new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), 0f));
	}
}

public class tk2dTiledSprite : tk2dBaseSprite
{
	[SerializeField] Vector2 _dimensions = new Vector2(50f, 50f);
	[SerializeField] Anchor _anchor = Anchor.LowerLeft;

	public Vector2 dimensions { get { return _dimensions; } set { _dimensions = value; } }
	public Anchor anchor { get { return _anchor; } set { _anchor = value; } }

	public override Bounds GetBounds() { return tk2dSlicedSprite.AnchoredBounds(_dimensions, _anchor, _scale); }
}

public class tk2dTextMesh : MonoBehaviour
{
	[SerializeField] string _text = "";
	[SerializeField] Color _color = Color.white;
	[SerializeField] Color _color2 = Color.white;
	[SerializeField] bool _useGradient;

	public string text { get { return _text; } set { _text = value ?? ""; } }
	public Color color { get { return _color; } set { _color = value; } }
	public Color color2 { get { return _color2; } set { _color2 = value; } }
	public bool useGradient { get { return _useGradient; } set { _useGradient = value; } }

	// Text and colours are kept as set; there is no mesh to rebuild.
	public void Commit() { }
	public void Resize() { Commit(); }
}

public class tk2dUIScrollableArea : MonoBehaviour
{
	public GameObject contentContainer;
	[SerializeField] float contentLength;
	[SerializeField] float visibleAreaLength = 1f;

	/// <summary>
	/// Setting these only stores the value here, while 2D Toolkit also updates the scroll area.
	/// </summary>
	public float ContentLength { get { return contentLength; } set { contentLength = value; } }
	public float VisibleAreaLength { get { return visibleAreaLength; } set { visibleAreaLength = value; } }
}
