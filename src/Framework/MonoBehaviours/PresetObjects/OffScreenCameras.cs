/*
 * Shows symbol animations through off-screen tk2d cameras. PlayAnimation finds or creates one
 * camera per reel symbol. It then reuses a cached animation copy, matched by symbol value, source
 * and tall height, or instantiates a new copy at the first free preset position. Finally it sets
 * the camera depth and aims the camera at the copy. ResetForSpin hides cameras and copies so they
 * can be reused. CleanAnimations destroys the copies and frees the positions, but the cameras
 * stay.
 */
using UnityEngine;
using System.Collections.Generic;

public class OffScreenCameras : MonoBehaviour
{
  public tk2dCamera _cameraPrefab;
  public Transform  _animationsRoot;

  /// <summary>
  /// Applied only when a camera is first created, so changing it later does not affect existing
  /// cameras.
  /// </summary>
  [HideInInspector]
  public float _zoomFactor = 1.0f;
  /// <summary>
  /// Added to every camera position in PlayAnimation.
  /// </summary>
  [HideInInspector]
  public Vector3 _camOffset = Vector3.zero;

  /// <summary>
  /// The reels camera draws at depth 3.5 and the symbols camera at 1.1, each plus the symbol's own
  /// depth offset.
  /// </summary>
  private const float _REELS_CAMERA_DEPTH = 3.5f;
  private const float _SYMBOLS_CAMERA_DEPTH = 1.1f;

  /// <summary>
  /// One entry per reel symbol that was ever animated. Entries are never removed, only deactivated.
  /// </summary>
  private List<CameraEntry> _cameras = new List<CameraEntry>();

  /// <summary>
  /// Cache of animation copies, keyed by symbol value, source and tall height. CleanAnimations
  /// clears it.
  /// </summary>
  private List<SymbolEntry> _animations = new List<SymbolEntry>();
  /// <summary>
  /// Preset slots. A slot is marked busy when a new copy is parked in it, and only CleanAnimations
  /// frees it again.
  /// </summary>
  public List<SymbolPos> _positions = new List<SymbolPos>();

  private SlotMachine _slotMachine;

  public static OffScreenCameras instance;

  private int _offScreenCameraId = 0;

  protected float _defaultDepth;

  private void Awake()
  {
    instance = this;
  }

  /// <summary>
  /// Returns the id of the entry that owns the given Unity camera, or -1. The id is set only for
  /// masked animations, so other entries report 0.
  /// </summary>
  public int GetOffscreenCameraId( Camera cam )
  {
    for( int i = 0, count = _cameras.Count; i < count; i++ )
    {
      CameraEntry cameraEntry = _cameras[i];
      if( cameraEntry._unityCamera == cam )
        return cameraEntry._id;
    }

    return -1;
  }

  public void PlayAnimation( SlotReelSymbol reelSymbol, Symbol symbol, AnimationSource source = AnimationSource.Normal, PaylineController.PaylineAnimationState state = null )
  {
    // Looked up on first use. The theme config, the reels and the payline colour are all read
    // through it.
    if( _slotMachine == null )
      _slotMachine = SlotMachine.instance;

    // A height and position of -1 let this symbol match a cached entry of any height and use the
    // normal frame prefab.
    if( symbol._stackableShortSymbol )
    {
      reelSymbol._tallSymbolHeight = -1;
      reelSymbol._tallPos = -1;
    }

    CameraEntry cameraEntry = null;
    for( int i = 0, count = _cameras.Count; i < count; i++ )
    {
      CameraEntry ce = _cameras[i];
      if( ce._symbol == reelSymbol )
      {
        cameraEntry = ce;
        break;
      }
    }

    if( cameraEntry == null )
    {
      tk2dCamera cam = (tk2dCamera)Instantiate( _cameraPrefab );
      cameraEntry = new CameraEntry();
      _cameras.Add( cameraEntry );
      cameraEntry._camera = cam;
      cameraEntry._unityCamera = cam.GetComponent<Camera>();
      _defaultDepth = cameraEntry._unityCamera.depth;
      cameraEntry._symbol = reelSymbol;
      cameraEntry._t = cam.transform;
      cameraEntry._t.parent = _animationsRoot;
      cameraEntry._camera.ZoomFactor = _zoomFactor;

      _offScreenCameraId++;
    }
    else
    {
      // Reactivated here because PauseAnimation and ResetForSpin deactivate cameras.
      cameraEntry._camera.gameObject.SetActive( true );
    }

    SymbolEntry symbolEntry = null;
    foreach( var se in _animations )
    {
      if( se._symbolValue == reelSymbol._symbolValue && se._source == source )
      {
        // A symbol with no tall height takes any cached entry of the same value and source. A tall
        // symbol needs an equal height.
        if( reelSymbol._tallSymbolHeight < 1 || se._tallSymbolHeight == reelSymbol._tallSymbolHeight )
        {
          symbolEntry = se;
          break;
        }
      }
    }

    if( symbolEntry == null )
    {
      SymbolAnimation animation = null;
      switch( source )
      {
        case AnimationSource.Normal:
          animation = symbol._symbolAnimation;
          break;
        case AnimationSource.Expanding:
          animation = symbol._expandingSymbolAnimation;
          break;
      }

      if( animation == null )
      {
        FC.Debug.LogError( "No animation associated with symbol: " + symbol._value );
        return;
      }

      if( reelSymbol._tallSymbolHeight > 0 && symbol._dynamicHeightStaticSymbols != null && symbol._dynamicHeightStaticSymbols.Length > 0 )
      {
        // Height is 1-based: a symbol of height 3 uses element 2, replacing the animation chosen
        // by source.
        animation = symbol._dynamicHeightStaticSymbols[reelSymbol._tallSymbolHeight - 1];
      }

      SymbolAnimation animationCopy = (SymbolAnimation)Instantiate( animation );
      animationCopy._t.parent = _animationsRoot;

      var animationRenderers = animationCopy.GetComponentsInChildren<SkeletonRenderer>( true );
      foreach( var animationRenderer in animationRenderers )
      {
        if( animationRenderer.useMaskMaterial )
        {
          animationRenderer.runOnRenderMaskedObjectCallback = true;
        }
      }

      FrameAnimation animationFrame = null;
      var frameToUse = reelSymbol._tallPos == -1 || reelSymbol._attachedTallSymbolOwner == null ? _slotMachine._themeConfig._fxSymbolFramePrefab : _slotMachine._themeConfig._fxTallSymbolFramePrefab;
      if( source == AnimationSource.Expanding )
      {
        frameToUse = _slotMachine._themeConfig._fxTallSymbolFramePrefab;
      }

      // Hi_Scatter symbols get no frame. The frame sits 150 units in front of the copy and takes
      // the payline colour.
      if( frameToUse != null && symbol._value != SymbolValue.Hi_Scatter )
      {
        animationFrame = (FrameAnimation)Instantiate( frameToUse );
        animationFrame.transform.parent = animationCopy._t;
        animationFrame.transform.localPosition = new Vector3( 0.0f, 0.0f, -150.0f );
        animationFrame.transform.localScale = Vector3.one;
        ColorableObject co = animationFrame.GetComponent<ColorableObject>();
        if( co != null )
          co._color = _paylineColor;
      }

      SymbolPos symPos = null;
      foreach( SymbolPos pos in _positions )
      {
        // The first free slot is claimed. Its holder copies the reels' scale and the slot's local
        // position.
        if( pos._busy == false )
        {
          pos._busy = true;

          symPos = pos;

          if( pos._reelsHolderT == null )
          {
            var reelsHolder = new GameObject();
            pos._reelsHolderT = reelsHolder.transform;
          }

          pos._reelsHolderT.parent = _animationsRoot;
          pos._reelsHolderT.localScale = _slotMachine._uiManagerSlotMachine._reels.localScale;
          pos._reelsHolderT.localPosition = pos._pos.localPosition;

          break;
        }
      }

      // With no free slot, the new copy is destroyed and nothing is cached.
      if( symPos == null )
      {
        FC.Debug.LogError( "Add symbol animation position to list." );
        Destroy( animationCopy.gameObject );
        return;
      }

      animationCopy._t.parent = symPos._reelsHolderT;
      animationCopy._t.localPosition = Vector3.zero;
      animationCopy._t.localScale = Vector3.one;

      animationCopy.Play( state );

      symbolEntry = new SymbolEntry();
      symbolEntry._symbolValue = reelSymbol._symbolValue;
      symbolEntry._animation = animationCopy;
      symbolEntry._frameAnimation = animationFrame;
      symbolEntry._source = source;

      // Otherwise the height stays 0, so this entry matches only symbols whose tall height is
      // below 1.
      if( reelSymbol._tallSymbolHeight > 0 )
      {
        symbolEntry._tallSymbolHeight = reelSymbol._tallSymbolHeight;
      }

      _animations.Add( symbolEntry );
    }
    else
    {
      symbolEntry._animation.gameObject.SetActive( true );

      // The animation always rewinds unless it disables rewinding on each pulse and a state with a
      // nonzero pulse is given. For example, pulse 0 rewinds and pulse 2 keeps playing. The frame
      // restarts in every case.
      bool rewind = true;
      if( !symbolEntry._animation._rewindOnEachPulse )
      {
        if( state != null )
        {
          if( state._pulseNumber == 0 )
          {
            rewind = true;
          }
          else
          {
            rewind = false;
          }
        }
      }

      if( rewind )
      {
        symbolEntry._animation.Rewind();
        symbolEntry._animation.Play( state );
      }

      if( symbolEntry._frameAnimation != null )
        symbolEntry._frameAnimation.Restart();
    }

    // The visible range is numSymbols minus the top and bottom extras. With a symbol height of 3,
    // row 1 uses the symbols camera, as does any row past that range. Rows in between render
    // through the reel masks.
    if( reelSymbol._attachedTallSymbolOwner != null )
    {
      var reel = _slotMachine._model._reels[reelSymbol._reelId];
      int row = reelSymbol._row + reelSymbol._tallPos;
      // Determine if we're using the reel masks for rendering or the symbol camera. 
      int symbolHeight = reelSymbol._tallSymbolHeight > 0 ? reelSymbol._tallSymbolHeight : _slotMachine._themeConfig._tallSymbolHeight;
      if( row < symbolHeight || row > reel._numSymbols - SlotReelModel.EXTRA_SYMBOLS_TOP - SlotReelModel.EXTRA_SYMBOLS_BOT )
      {
        symbolEntry._animation._usedCamera = SymbolAnimation.UsedCamera.Symbols;
      }
      else
      {
        symbolEntry._animation._usedCamera = SymbolAnimation.UsedCamera.Reels;
      }
    }
    else
    {
      symbolEntry._animation._usedCamera = SymbolAnimation.UsedCamera.Reels;
    }

    // Masked animations give the camera the symbol's mask id, which GetOffscreenCameraId then
    // reports.
    if( symbolEntry._animation._mask != null )
    {
      cameraEntry._id = reelSymbol._uniqueMaskId;
    }

    cameraEntry._unityCamera.depth = symbolEntry._animation._usedCamera == SymbolAnimation.UsedCamera.Reels ? _REELS_CAMERA_DEPTH + symbol._offscreenCameraDepthOffset : _SYMBOLS_CAMERA_DEPTH + symbol._offscreenCameraDepthOffset;

    var offset = Vector3.zero;
    Vector3 cameraPos;
    // The camera is offset by the negated world position of the symbol, or of the tall owner's
    // attached symbol.
    if( reelSymbol._attachedTallSymbolOwner == null )
    {
      cameraPos = new Vector3( -reelSymbol._t.position.x, -reelSymbol._t.position.y, 0.0f );
    }
    else
    {
      offset = new Vector3( -reelSymbol._attachedTallSymbolOwner._attachedTallSymbol.position.x, -reelSymbol._attachedTallSymbolOwner._attachedTallSymbol.position.y, 0.0f );
      cameraPos = offset;
    }

    offset = cameraPos;

    // Expanding animations keep the symbol's x but take their y from the middle symbol of reel 0.
    if( source == AnimationSource.Expanding )
    {
      var reel = _slotMachine._model._reels[0];
      var middleSymbol = reel._view._symbolsFromTopToBottom[reel._middleSymbol];
      offset = new Vector3( -reelSymbol._t.position.x, -middleSymbol._t.position.y, 0.0f );
    }

    // Subtracting the symbol position from the copy's position, 1750 units back, frames the copy
    // as the symbol is placed on screen.
    cameraEntry._t.position = symbolEntry._animation.transform.position + new Vector3( 0.0f, 0.0f, -1750.0f ) + offset + _camOffset;
  }

  /// <summary>
  /// Only the camera is hidden here. The animation copy keeps running.
  /// </summary>
  public void PauseAnimation( SlotReelSymbol reelSymbol )
  {
    foreach( var camEntry in _cameras )
    {
      if( camEntry._symbol == reelSymbol )
        camEntry._camera.gameObject.SetActive( false );
    }
  }

  /// <summary>
  /// Skips cameras that have been destroyed. Copies are hidden rather than destroyed, so the next
  /// PlayAnimation reuses them.
  /// </summary>
  public void ResetForSpin()
  {
    foreach( var ce in _cameras )
    {
      if( ce._camera == null || ce._camera.gameObject == null )
        continue;

      ce._camera.gameObject.SetActive( false );
    }

    foreach( var anim in _animations )
    {
      if( anim._frameAnimation != null )
        anim._frameAnimation.Stop();
      if( anim._animation != null )
        anim._animation.gameObject.SetActive( false );
    }
  }

  /// <summary>
  /// Frames are children of the copies, so they are destroyed with them. Holders and cameras
  /// remain.
  /// </summary>
  public void CleanAnimations()
  {
    foreach( var anim in _animations )
    {
      Destroy( anim._animation.gameObject );
    }

    _animations.Clear();

    foreach( var pos in _positions )
    {
      pos._busy = false;
    }
  }

  /// <summary>
  /// Assumes _slotMachine has already been set, which PlayAnimation does before it reads this.
  /// </summary>
  private Color _paylineColor
  {
    get
    {
      if( _slotMachine._themeConfig._useCustomPaylinesColor )
        return _slotMachine._themeConfig._customPaylinesColor;

      return Color.white;
    }
  }

  [System.Serializable]
  public class CameraEntry
  {
    public Camera _unityCamera;
    public tk2dCamera _camera;
    public Transform _t;
    public SlotReelSymbol _symbol;
    public int _id;
  }

  [System.Serializable]
  public class SymbolEntry
  {
    public SymbolValue _symbolValue;
    public SymbolAnimation _animation;
    public FrameAnimation _frameAnimation;
    public AnimationSource _source;
    public int _tallSymbolHeight;
  }

  [System.Serializable]
  public class SymbolPos
  {
    public Transform _pos;
    public Transform _reelsHolderT;
    public bool _busy = false;
  }

  /// <summary>
  /// Expanding selects the expanding animation, the tall frame prefab and the middle-row camera
  /// offset.
  /// </summary>
  public enum AnimationSource
  {
    Normal,
    Expanding
  }



}
