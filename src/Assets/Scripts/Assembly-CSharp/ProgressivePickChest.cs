/*
 * A pickable chest that picks its visual, hovers while idle, and reports clicks to listeners. Show
 * turns on the view for the game's current round, or else one random view. It then starts the
 * hover and either raises OnStartAnimate or plays a scale-in tween. Update moves and pulses the
 * chest around the position captured in Show. SetForPicking and UnsetForPicking gate OnClickEvent,
 * which also checks a pick delay stored on the shared game and then raises OnClick. Hide lets a
 * listener animate the exit, or else deactivates the object.
 */
using Holoville.HOTween;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ProgressivePickChest : MonoBehaviour
{
    /// <summary>
    /// Pairs a round number with the view shown on that round; several entries may share a round,
    /// and every matching view is activated.
    /// </summary>
    [Serializable]
    public class RoundView
    {
        public int _round;

        public GameObject _view;
    }

    public Button _uGUIButton;

    public ParticleSystem _clickFxPrefab;

    public ParticleSystem _highlightFx;

    [HideInInspector]
    public int _index;

    public bool _idleAnimate = true;

    public float _amplitudeMultiplier = 1f;

    public GameObject[] _randomViews;

    public List<RoundView> _roundViews;

    [HideInInspector]
    public Transform _t;

    [HideInInspector]
    public bool _readyForPicking;

    [HideInInspector]
    public Vector3 _finalPos;

    [HideInInspector]
    public ProgressivePickGame _game;

    private bool _animateHover;

    private Vector3 _hoveringSpeed;

    private float _time;

    [HideInInspector]
    public bool _clickedByUser;

    public float amplitude { get; set; }

    public event Action<ProgressivePickChest> OnClick;

    public event Action<ProgressivePickChest> OnStartAnimate;

    public event Action<ProgressivePickChest> OnHideAnimate;

    private void Awake()
    {
        _t = base.transform;
        if (_uGUIButton == null)
        {
            _uGUIButton = GetComponent<Button>();
        }
        if (_uGUIButton != null)
        {
            _uGUIButton.interactable = false;
        }
    }

    public void Show()
    {
        bool flag = false;
        if (_roundViews != null && _game != null)
        {
            foreach (RoundView roundView in _roundViews)
            {
                if (roundView._round == _game.currentRound)
                {
                    if (roundView._view != null)
                    {
                        roundView._view.SetActive(value: true);
                        flag = true;
                    }
                }
                else if (roundView._view != null)
                {
                    roundView._view.SetActive(value: false);
                }
            }
        }
        // The random fallback runs only when no round view was activated, including when _game or
        // _roundViews is null; exactly one random view stays active.
        if (!flag && _randomViews.Length > 0)
        {
            int num = UnityEngine.Random.Range(0, _randomViews.Length);
            for (int i = 0; i < _randomViews.Length; i++)
            {
                GameObject gameObject = _randomViews[i];
                gameObject.SetActive(num == i);
            }
        }
        if (_idleAnimate)
        {
            // The hover moves the chest around this captured local position and rewrites
            // localPosition every frame, so moves made after Show are lost unless _finalPos is
            // updated.
            _finalPos = _t.localPosition;
            _hoveringSpeed = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));
            _time = UnityEngine.Random.Range(0f, 5f);
            _animateHover = true;
            amplitude = 10f * _amplitudeMultiplier;
            // HOTween.From animates amplitude from 0 up to the value just set over 0.5 s, so the
            // hover eases in.
            HOTween.From(this, 0.5f, new TweenParms().Prop("amplitude", 0));
        }
        if (this.OnStartAnimate != null)
        {
            this.OnStartAnimate(this);
        }
        else
        {
            PlayStartShowAnimation();
        }
    }

    private void PlayStartShowAnimation()
    {
        HOTween.From(_t, 0.5f, new TweenParms().Prop("localScale", new Vector3(0f, 0f, 0f)).Ease(EaseType.EaseOutCirc));
    }

    private void Update()
    {
        if (_idleAnimate && _animateHover && _t != null)
        {
            _time += Time.deltaTime;
            Vector3 finalPos = _finalPos;
            finalPos.x += amplitude * Mathf.Cos(_hoveringSpeed.x * _time);
            finalPos.y += amplitude * Mathf.Sin(_hoveringSpeed.y * _time);
            // Scale pulses by amplitude times 0.006: with a multiplier of 1 the amplitude is 10,
            // so x and y scale swing between 0.94 and 1.06 while z stays 1.
            float num = amplitude * 0.006f;
            float num2 = 1f + num * Mathf.Sin(_hoveringSpeed.z * _time);
            _t.localScale = new Vector3(num2, num2, 1f);
            _t.localPosition = finalPos;
        }
    }

    public void Hide()
    {
        if (this.OnHideAnimate != null)
        {
            this.OnHideAnimate(this);
        }
        else
        {
            base.gameObject.SetActive(value: false);
        }
    }

    public void SetForPicking()
    {
        if (_uGUIButton != null)
        {
            _uGUIButton.interactable = true;
        }
        _readyForPicking = true;
        _clickedByUser = false;
    }

    public void UnsetForPicking()
    {
        if (_uGUIButton != null)
        {
            _uGUIButton.interactable = false;
        }
        _readyForPicking = false;
    }

    public void OnClickEvent()
    {
        // The delay lives on the shared game object, so a pick on any chest blocks clicks on every
        // chest of that game until the value is no longer positive.
        if (_game._pickChestDelay > 0f)
        {
            return;
        }
        if (!_readyForPicking)
        {
            return;
        }
        // Cleared before OnClick is raised, so further clicks on this chest are ignored until
        // SetForPicking runs again.
        _readyForPicking = false;
        PlayPickFx();
        _game._pickChestDelay = 0.2f;
        if (this.OnClick != null)
        {
            this.OnClick(this);
        }
    }

    private void PlayPickFx()
    {
        if (_clickFxPrefab != null)
        {
            ParticleSystem particleSystem = UnityEngine.Object.Instantiate(_clickFxPrefab);
            if (particleSystem != null)
            {
                particleSystem.transform.parent = _t.parent;
                // The effect is parented next to the chest, offset by -50 on z from its position,
                // and moved to the UI layer.
                particleSystem.transform.position = _t.position + new Vector3(0f, 0f, -50f);
                HelperMethods.ChangeLayer(particleSystem.gameObject, Layers.uiLayer, false);
            }
        }
    }
}
