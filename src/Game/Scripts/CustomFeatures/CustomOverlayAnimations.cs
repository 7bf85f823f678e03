/*
 * Animates an overlay symbol when the slot machine pays out. Star and tournament symbols first
 * spew experience or tournament points from a temporary origin object. The symbol's art then fades
 * and shrinks while Update rotates it. The component listens to the machine's payout, spin-start
 * and load events. A spin start marks the animation done, so the next payout, or a load, destroys
 * the overlay and its origin instead of animating again.
 */
using Holoville.HOTween;
using UnityEngine;
using UnityEngine.UI;

public class CustomOverlayAnimations : MonoBehaviour
{
    public int _reelId;

    private SlotReelSymbol _symbol;
    private SlotMachineModel _model;
    private Transform _spewingOrigin;
    private bool _isAnimating;
    private bool _doneAnimating;
    private bool _playedSoundThisSpin;
    /// <summary>
    /// Duration in seconds shared by the fade tween and the shrink tween.
    /// </summary>
    private float _animationLength = 1f;

    private void Start()
    {
        _model = SlotMachine.instance._model;
        _symbol = GetComponent<SlotReelSymbol>();

        SlotMachine.instance.OnPayout += OnPayout;
        SlotMachine.instance.OnSpinStart += OnSpinStart;
        SlotMachine.instance.OnLoad += OnLoad;
    }

    private void Update()
    {
        if (_isAnimating)
        {
            // Uses the plain sprite when there is no art sprite. It turns 25 degrees per frame, so
            // the rotation speed depends on frame rate.
            Transform target = _symbol._spriteArt != null ? _symbol._spriteArt.transform : _symbol._sprite.transform;

            target.RotateAround(_symbol._t.position, Vector3.forward, 25f);
            
            // Once the shrink passes half scale, the text becomes fully transparent.
            if (target.localScale.x <= 0.5f)
            {
                _symbol._text.color = new Color(0f, 0f, 0f, 0f);
            }
        }
    }

    private void OnPayout()
    {
        if (_doneAnimating)
        {
            RemoveOverlaySymbol();
            return;
        }
            
        _symbol._text.transform.SetParent(_symbol._t);

        // The origin is placed at the symbol's position and parented to the symbol's grandparent;
        // it is destroyed in RemoveOverlaySymbol.
        _spewingOrigin = new GameObject("overlay symbol spewing origin").transform;
        _spewingOrigin.position = _symbol._t.position;
        _spewingOrigin.SetParent(_symbol._t.parent.parent);

        if (_symbol._symbolValue == SymbolValue.Xp_Star)
        {
            Brain.instance._xp._view.AddFakeExperienceWithSpewingStars(_model._lastBetAmountStarsXp / _model._amountStarsXp, _spewingOrigin, _model.GetExpStarAmount());
        }
        else if (_symbol._symbolValue == SymbolValue.Tournament_Symbol)
        {
            // During free spins the points are sent to the free-spin balance's coin target;
            // otherwise the default target is used.
            if (_model._isFreeSpinning)
            {
                SpewManager.instance.SpewTournamentPoints(TournamentDataManager.instance.GetReelTournamentPointAmount(), 0.1f, _spewingOrigin, CreditBalance.instanceFreeSpin._coinTarget, null, CreditBalance.instanceFreeSpin, 0f, false, "<sprite=0>");
            }

            else
            {
                SpewManager.instance.SpewTournamentPoints(TournamentDataManager.instance.GetReelTournamentPointAmount(), 0.1f, _spewingOrigin);
            }
        }

        // The fade and the shrink run together, and the text is hidden when the fade completes.
        HOTween.To(_symbol._spriteArt, _animationLength, new TweenParms().Prop("color", new Color(1f, 1f, 1f, 0f)).Ease(EaseType.EaseInQuad).OnComplete(() =>
        {
            _symbol._text.gameObject.SetActive(false);
        }));

        HOTween.To(_symbol._spriteArt.transform, _animationLength, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.EaseOutSine));

        _isAnimating = true;

        // The accent sound plays at most once per spin, even if OnPayout fires several times.
        if (!_playedSoundThisSpin)
        {
             _playedSoundThisSpin = true;
             AudioPlayer.instance.PlayRandomSoundEffect(AudioPlayer.instance._globalAudio._starAccent);
        }
    }

    private void OnSpinStart()
    {
        // Runs any pending star experience callback before resetting for the new spin.
        if (UiManager.instance._pendingExpManagerStars != null)
        {
             UiManager.instance._pendingExpManagerStars();
        }
        
        _symbol._text.color = new Color(0f, 0f, 0f, 0f);
        _isAnimating = false;
        // Marks the overlay done, so the next OnPayout removes it instead of replaying the
        // animation.
        _doneAnimating = true;
        _playedSoundThisSpin = false;
    }

    private void OnLoad()
    {
        RemoveOverlaySymbol();
    }

    private void RemoveOverlaySymbol()
    {
        // The origin exists only if OnPayout has already run.
        if (_spewingOrigin != null && _spewingOrigin.gameObject != null)
        {
            Destroy(_spewingOrigin.gameObject);
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Also runs after RemoveOverlaySymbol destroys this object, so all three subscriptions are
    /// removed in every case.
    /// </summary>
    private void OnDestroy()
    {
        SlotMachine.instance.OnPayout -= OnPayout;
        SlotMachine.instance.OnSpinStart -= OnSpinStart;
        SlotMachine.instance.OnLoad -= OnLoad;
    }
}
