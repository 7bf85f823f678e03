// Stand-in for 2D Toolkit's tk2dButton: a touch (the engine's pointer down / up / click) raises ButtonDownEvent,
// ButtonAutoFireEvent every frame while held, ButtonUpEvent, and on a click sends the message messageName to
// targetObject; the sprite shows buttonDownSprite while held.
using UnityEngine;
using UnityEngine.EventSystems;

public class tk2dButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
	public delegate void ButtonHandler(tk2dButton source);

	public Camera viewCamera;
	public GameObject targetObject;
	public string messageName = "";
	public string buttonDownSprite = "";
	public string buttonUpSprite = "";

	public event ButtonHandler ButtonAutoFireEvent;
	public event ButtonHandler ButtonDownEvent;
	public event ButtonHandler ButtonUpEvent;

	// The touch that is holding the button (no movement in the stand-in).
	public Touch _touch;

	bool _held;
	int _upSpriteId = -1;
	tk2dBaseSprite _sprite;

	void Awake()
	{
		_sprite = GetComponent<tk2dBaseSprite>();
		if (_sprite != null) _upSpriteId = _sprite.spriteId;
	}

	// The sprite shown when the button is not held.
	public void UpdateSpriteIds(int upSpriteId, string upSpriteName)
	{
		_upSpriteId = upSpriteId;
		buttonUpSprite = upSpriteName;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if (!isActiveAndEnabled) return;
		_held = true;
		_touch = new Touch();
		ShowSprite(buttonDownSprite);
		if (ButtonDownEvent != null) ButtonDownEvent(this);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (!_held) return;
		_held = false;
		if (_sprite != null && _upSpriteId >= 0) _sprite.spriteId = _upSpriteId;
		if (ButtonUpEvent != null) ButtonUpEvent(this);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (!isActiveAndEnabled) return;
		if (targetObject != null && !string.IsNullOrEmpty(messageName)) targetObject.SendMessage(messageName);
	}

	void Update()
	{
		if (_held && ButtonAutoFireEvent != null) ButtonAutoFireEvent(this);
	}

	void OnDisable()
	{
		_held = false;
	}

	void ShowSprite(string spriteName)
	{
		if (_sprite != null && _sprite.Collection != null && !string.IsNullOrEmpty(spriteName)) _sprite.SetSprite(spriteName);
	}
}
