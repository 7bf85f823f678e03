/*
 * Full-screen window that shows the push-permission image and forwards the player's answer to
 * IncentivizedPush. Awake publishes the instance and builds a texture and material from a JPEG
 * stored as a TextAsset; OnDestroy releases both. Hide counts as a No unless an answer was already
 * given.
 */
using UnityEngine;

public class IncentivizedPushWindow : FullScreenWindow
{
    public static IncentivizedPushWindow instance;
    public Renderer _renderer;

    //full screen promo image
    private Material _mat;
    private Texture2D _tex;

    private bool _buttonClicked = false;
    public override void Awake()
    {
        instance = this;

        LoadSprite();
        base.Awake();
    }

    public override void Start()
    {
        base.Start();
        DoneLoading();
    }

    public void LoadSprite()
    {
        // The path picks the image for the current scale factor, so 2 gives
        // incentivized-push-2x.jpg.
        TextAsset textureData = Resources.Load<TextAsset>(string.Format("images/Promo-IncentivizedPush/incentivized-push-{0}x.jpg", new object[] { Brain.instance._scaleFactor }));

        // LoadImage replaces the 1x1 size with the decoded image's size.
        _tex = new Texture2D(1, 1, TextureFormat.RGB24, false);
        // HideAndDontSave objects are not unloaded automatically, so OnDestroy destroys both the
        // texture and the material.
        _tex.hideFlags = HideFlags.HideAndDontSave;
        _tex.LoadImage(textureData.bytes);

        _mat = new Material(Shader.Find("tk2d/BlendVertexColor"));
        _mat.mainTexture = _tex;
        _mat.hideFlags = HideFlags.HideAndDontSave;

        _renderer.material = _mat;
    }

    public override void Hide()
    {
        // Closing without an answer records No; _buttonClicked keeps a second answer from being
        // sent.
        NoButtonOnClick();
        base.Hide();
    }

    private void YesButtonOnClick()
    {
        if (!_buttonClicked)
        {
            _buttonClicked = true;
            IncentivizedPush.YesButtonOnClick();
            CloseButtonOnClick();
        }
    }

    private void NoButtonOnClick()
    {
        if (!_buttonClicked)
        {
            _buttonClicked = true;
            IncentivizedPush.NoButtonOnClick();
            CloseButtonOnClick();
        }
    }

    void OnDestroy()
    {
        if (_tex != null)
        {
            Destroy(_tex);
            _tex = null;
        }

        if (_mat != null)
        {
            Destroy(_mat);
            _mat = null;
        }
    }
}
