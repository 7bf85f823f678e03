/*
 * Shows a texture in a RawImage and caches its transform and GameObject. Any texture assigned in
 * the editor is loaded during Awake.
 */
using UnityEngine;

public class FCQuadSprite : MonoBehaviour
{
	public UnityEngine.UI.RawImage _image;

	public Transform _t;
	public GameObject _go;

	// if texture is given through the editor
	public Texture2D _tex;
	public float _texWidth;
	public float _texHeight;
	protected bool _textureOwner = false;

	#region unity

	void Awake()
	{
		_t = transform;
		_go = gameObject;

		if (_tex != null)
		{
			LoadTexture(_tex, _texWidth, _texHeight);
		}
	}

	#endregion

	#region interface

	public void LoadTexture(Texture2D tex, float width=0, float height=0)
	{
		if (tex == null)
		{
			FC.Debug.LogError("FCQuadSprite: LoadTexture: texture is null! " + gameObject.name);
		}

		_tex = tex;
		_textureOwner = false;

		_texWidth = _tex.width;
		_texHeight = _tex.height;

		_image.texture = tex;
		RectTransform rt = _image.GetComponent<RectTransform>();
		// Width follows the texture's aspect ratio at the current height: a 200x100 texture at
		// height 50 gives width 100.
		rt.sizeDelta = new Vector2((_texWidth/_texHeight)*rt.sizeDelta.y, rt.sizeDelta.y);
	}

	#endregion

	protected virtual void OnDestroy()
	{
		if (_tex != null)
		{
			// LoadTexture clears ownership, so textures set through it are released here but not
			// destroyed.
			if (_textureOwner)
			{
				Destroy(_tex);
			}
			_tex = null;
		}
	}
}
