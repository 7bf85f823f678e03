/*
 * Drives a fill bar from a value between 0 and 1. AnimateToPercent stores the target in _percent
 * at once and has HOTween tween _currentPercent toward it. Each tween update writes that value to
 * the shader's _ColorPercent, moves the fill particles to the matching height and sets gem
 * emission from the target. When the tween ends the particles stop, and a target of zero resets
 * the whole bar. AnimateToCenter waits for the last fill tween's duration, then sends a fireball
 * to _targetPosition, fades, and starts the frenzy effect. That effect is instantiated once and
 * replayed after that.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;

public class FrenzyBar : MonoBehaviour
{
    public tk2dSprite _animatedSprite;         //pozadina i ostalo 

    public ParticleSystem _particles;
    public ParticleSystem _idleParticles;
    public ParticleSystem _blinkingParticles;   //bljeskanje plamenova
    
    public ParticleSystem _gemSparklesParticles;    //iskrenje oko gema
    public ParticleSystem _gemGlowParticles;        //oko gema
    public tk2dSprite _gemSprite;                   //gem

    /// <summary>
    /// Full fill height in local units. It is sent to the shader, and particles sit at _height
    /// times the percent: 0.5 gives y 255.
    /// </summary>
    public float _height = 510f;
    /// <summary>
    /// Target fill from 0 to 1, set at once. _currentPercent is the value that is animated toward
    /// it.
    /// </summary>
    public float _percent;  //%  

    public Vector3 _targetPosition;
    public Vector3 _winareaPosition;

    private Material _material;

    /// <summary>
    /// Seconds for a full 0 to 1 sweep. Shorter changes take proportionally less time.
    /// </summary>
    private float _animationTime = 3f;
    private Tweener _percentTweener;
    private Vector3 _initialPosition;

    public Color _particlesColor;
    
    public Transform _fireballStart;

    public GameObject _fireballStartParticlesPrefab;
    public GameObject _fireballEndParticlesPrefab;
    public GameObject _frenzyModeFxPrefab;

    public GameObject _fireballPrefab;
    public GameObject _winareaParticlesPrefab;

    /// <summary>
    /// Assigned in Awake, so with several bars it refers to the most recently awakened one.
    /// </summary>
    public static FrenzyBar instance;

    public tk2dSprite _fadeSprite;
    private float _currentAnimationTime;

    private float _gemSparklesMinEmission;
    private float _gemSparklesMaxEmission = 0.7f;

    private float _gemGlowMinEmission = 5;
    private float _gemGlowMaxEmission = 80;

    private ParticleSystem _frenzyModeFx;

    private bool _isBlinking;

    /// <summary>
    /// HOTween finds this property by the name string "_currentPercent", so renaming it needs the
    /// same change in AnimateToPercent.
    /// </summary>
    public float _currentPercent { get; set; }  

    #region Unity Messages

    private void Awake()
    {
        instance = this;
        if (_gemSprite != null)
        {
            // The same dim grey that AnimateToPercent uses for percent 0.
            _gemSprite.color = new Color(0.6f, 0.6f, 0.6f, 1);
        }
    }

    private void OnDestroy()
    {
    }

    void Start ()
    {
        if (_animatedSprite != null && _animatedSprite.GetComponent<Renderer>() != null)
        {
            // Reading Renderer.material gives this renderer its own material instance, so the
            // float settings below affect only this bar.
            _animatedSprite.GetComponent<Renderer>().material.shader = Shader.Find("tk2d/BlendVertexColorBlackPercent");
            _material = _animatedSprite.GetComponent<Renderer>().material;
        }
        // _material is null before this point, so these are the first shader values that take
        // effect.
        SetMaterialSpriteHeight(_height);
        SetMaterialPercent(_percent);

        UpdateGemParticles();

        // Captured once. ResetAnimation restores it, and the fireball's z is derived from it.
        _initialPosition = transform.localPosition;

        // Tints every child particle system except the blinking flames with _particlesColor.
        ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();
        foreach (var system in particles)
        {
            if (system == _blinkingParticles)
            {
                continue;
            }
            system.startColor = _particlesColor;
        }
	}

    #endregion


    #region Public Methods

    //prelaz sa tacnje 0 na tacnju X
    public void AnimateToPercent(float percent)
    {
        // Only values above 1 are clamped, for example 1.3 becomes 1. Negative values pass
        // through.
        if (percent >= 1)
        {
            percent = 1;
        }

        // A full bar ignores further requests to be full.
        if (_percent >= 1 && percent >= 1)
        {
            return;
        }

        if (percent == _percent)
        {
            return;
        }

        float oldPercent = _percent;
        _percent = percent;

        // On first reaching 100%, fades the overlay to half-transparent black over 0.2 seconds.
        if (oldPercent != 1 && _percent == 1)   //kod 100% animacija gema 
        {
            Fade(0.2f, 0f, new Color(0, 0, 0, 0.5f));
        }

        if (_gemSprite != null)
        {
            if (percent == 0)   //ugasen gem na percentu nula
            {
                _gemSprite.color = new Color(0.6f, 0.6f, 0.6f, 1);
            }
            else   //podloga sa bojom gema
            {
                // Brightens from 0.6 grey toward white: percent 0.5 gives 0.8 on each channel.
                _gemSprite.color = new Color(0.6f + 0.4f * percent, 0.6f + 0.4f * percent, 0.6f + 0.4f * percent, 1);
            }
        }

        //prelaz na drugaciju tacnju
        if (_percentTweener != null)    //ukoliko postoji tweener prekini se 
        {
            // Finishing the old tween keeps two tweens from driving _currentPercent at once.
            _percentTweener.Complete();
            _percentTweener = null;
        }

        if (_percent != 0 && _idleParticles != null)
        {
            _idleParticles.Play();
        }

        // Mathf.Abs(razlika razmice) tj na koliko tacnji treba prebaciti
        _currentAnimationTime =  Mathf.Abs(oldPercent - _percent) * _animationTime;
        _percentTweener = HOTween.To(this, _currentAnimationTime, new TweenParms()
                        .Prop("_currentPercent", percent)
                        .OnUpdate(PercentAnimUpdate)
                        .OnComplete(PercentAnimComplete)
                        .Ease(EaseType.EaseInSine));

        if(_isBlinking)
        {
            // Any new fill level ends the blinking effect.
            StopBlinking();
        }

        PlayParticles();
    }

    public void ResetAnimation()
    {
        // Reactivates the object first, since this is also reached at the end of a tween back to
        // 0.
        gameObject.SetActive(true);
        
        _percent = 0;             //0%
        _currentPercent = 0;      //0%
        SetMaterialPercent(_percent);

        StopParticles();

        UpdateGemParticles();

        // Puts the fill particles back at the bottom, (0, 0, 0).
        MoveParticlesTo(Vector3.zero);

        transform.localPosition = _initialPosition;

        StopFrenzyFxParticles();
    }

    public void AnimateToCenter()
    {
        // The delay is the last fill duration, so the fireball starts once the bar has finished
        // filling. Without a prior fill it is 0.
        StartCoroutine(AnimateToCenterCor(_currentAnimationTime));
    }

    IEnumerator AnimateToCenterCor(float delay)
    {
        // Starts the sequence: launch particles, a 0.2 second pause, a 0.3 second fireball flight,
        // then 1 second later the fade and the frenzy effect.
        yield return new WaitForSeconds(delay);

        StartFireball(_fireballStart.position);

        yield return new WaitForSeconds(0.2f);

        GameObject _fireball =  Instantiate(_fireballPrefab, _fireballStart.position, Quaternion.identity) as GameObject;
        if (_fireball != null)
        {
            _fireball.transform.parent = _fireballStart.transform.parent;
            var ps = _fireball.GetComponent<ParticleSystem>();
            if (ps != null)
            {
                ps.Play();
            }
            // Sets the flight target's z 500 units below the bar's starting z.
            _targetPosition.z = _initialPosition.z - 500;
            HOTween.To(_fireball.transform, 0.3f, new TweenParms()
                .Prop("position", _targetPosition)
                .OnComplete(MoveToCenterAnimComplete)
                .Ease(EaseType.EaseInSine));

            // Destroyed at 0.4 seconds, just after its 0.3 second flight and the end particles it
            // triggers.
            Destroy(_fireball, 0.4f);
        }

        yield return new WaitForSeconds(1f);

        Fade(0.2f, 0f, new Color(0, 0, 0, 0f));

        //instantiranje efekta za osvetljavanje matrice za frenzy mode
        PlayFrenzyFxParticles();
    }

    #endregion


    #region Private Methods

    void PercentAnimUpdate()
    {
        SetMaterialPercent(_currentPercent);      
        // z -20 keeps the emitters in front of the bar.
        MoveParticlesTo(new Vector3(0, _height * _currentPercent, -20));
        // Emission follows the target _percent rather than the animated value, so it jumps to its
        // final rate at the start of the tween.
        UpdateGemParticles();
    }

    void PercentAnimComplete()
    {
        StopParticles();

        // The idle flames stop only when the bar ends empty or full.
        if (_percent == 0 || _percent >= 1)   //ukoliko prebacimo na percent nive 0 ili 1
        {
            if (_idleParticles != null)
            {
                _idleParticles.Stop();
            }
        }

        if (_percent == 0)   // ukoliko prebacimo na percenr nule 
        {
            ResetAnimation();
        }
    }

    void MoveToCenterAnimComplete()
    {
        // The end burst spawns at z -99, at the target's x and y.
        _targetPosition.z = -99;
        EndFireball(_targetPosition);
    }

    void SetMaterialPercent(float val)    //0-1
    {
        if (_material != null)
        {
            _material.SetFloat("_ColorPercent", val);
        }
    }

    void SetMaterialSpriteHeight(float val)
    {
        if (_material != null)
        {
            _material.SetFloat("_SpriteHeight", val);
        }
    }

    void PlayParticles()
    {
        if (_particles != null)
        {
            _particles.Play();
        }
    }

    void StopParticles()
    {
        if (_particles != null)
        {
            _particles.Stop();
        }
    }

    void MoveParticlesTo(Vector3 pos)
    {
        if (_particles != null)
        {
            _particles.transform.localPosition = pos;

            // _idleParticles is used only when _particles is set, and it must then be assigned
            // too.
            _idleParticles.transform.localPosition = pos;
        }
    }

    void UpdateGemParticles()
    {
        if (_gemGlowParticles != null)
        {
            // Example: at _percent 0.5 the glow emits 42.5 and the sparkles 0.35.
            _gemGlowParticles.emissionRate = Mathf.Lerp(_gemGlowMinEmission, _gemGlowMaxEmission, _percent);
        }
        
        if (_gemSparklesParticles != null)
        {
            _gemSparklesParticles.emissionRate = Mathf.Lerp(_gemSparklesMinEmission, _gemSparklesMaxEmission, _percent);
        }
    }

    void StartFireball(Vector3 position)
    {
        if (_fireballStartParticlesPrefab != null)
        {
            GameObject _fireball = Instantiate(_fireballStartParticlesPrefab, position, Quaternion.identity) as GameObject;
            if (_fireball != null)
            {
                _fireball.transform.parent = _fireballStart.transform.parent;
            }
        }
    }

    void EndFireball(Vector3 position)
    {
        if (_fireballEndParticlesPrefab != null)
        {
            GameObject _fireball = Instantiate(_fireballEndParticlesPrefab, position, Quaternion.identity) as GameObject;
            if (_fireball != null)
            {
                _fireball.transform.parent = _fireballStart.transform.parent;
                Vector3 pos = _fireball.transform.position;
                // Keeps the instantiated z and overrides only x and y.
                pos.x = _targetPosition.x;
                pos.y = _targetPosition.y;
                _fireball.transform.position = pos;
            }
        }
    }

    void Fade(float time, float delay, Color targetColor)
    {
        if (_fadeSprite == null)
        {
            return;
        }
        HOTween.To(_fadeSprite, time, new TweenParms()
                .Prop("color", targetColor)
                .Delay(delay));
    }

    /// <summary>
    /// Instantiranje efekta za osvetljavanje matrice za frenzy mode
    /// </summary>
    public void PlayFrenzyFxParticles()
    {
        // After the first run the existing effect is replayed instead of creating another.
        if(_frenzyModeFx != null)
        {
            _frenzyModeFx.Play();

            FrenzyModeGlowController glowController = _frenzyModeFx.GetComponent<FrenzyModeGlowController>();
            if(glowController != null)
            {
                glowController.StartGlowing();
            }
        }
        else if (_frenzyModeFxPrefab != null)
        {
            GameObject fireball = Instantiate(_frenzyModeFxPrefab) as GameObject;

            if (fireball != null)
            {
                fireball.transform.parent = transform;

                Vector3 pos = fireball.transform.position;
                pos.x = _targetPosition.x;
                pos.y = _targetPosition.y;  //sredina zraka
                // The effect goes at the target's x and y, 180 units further along z than where it
                // was spawned.
                pos.z += 180f;              //udaljenost u odnosu na centar frenzi bara
                fireball.transform.position = pos;

                if (SlotMachine.instance != null)
                {
                    // When a slot machine exists, its reels' x and y replace the target's.
                    Vector3 reelsPos = SlotMachine.instance._uiManagerSlotMachine._reels.position;
                    pos.x = reelsPos.x;
                    pos.y = reelsPos.y;  
                    fireball.transform.position = pos;
                }

                Vector3 pos2 = fireball.transform.localPosition;
                // Its local z is finally forced to -200, whichever placement was used above.
                pos2.z = -200;
                fireball.transform.localPosition = pos2;

                _frenzyModeFx = fireball.GetComponent<ParticleSystem>();

                if(_frenzyModeFx != null)
                {
                    _frenzyModeFx.Play();
                    
                    FrenzyModeGlowController glowController = _frenzyModeFx.GetComponent<FrenzyModeGlowController>();
                    if(glowController != null)
                    {
                        glowController.StartGlowing();
                    }
                }
            }
        }
        else
        {
            FC.Debug.LogError("Frenzy fx not set.");
        }
    }

    public void StopFrenzyFxParticles()
    {
        if (_frenzyModeFx != null)
        {
            FrenzyModeGlowController glowController = _frenzyModeFx.GetComponent<FrenzyModeGlowController>();
            if (glowController != null)
            {
                glowController.StopGlowing();
            }

            _frenzyModeFx.Stop();

            // Light controllers are disabled here. The play path does not re-enable them.
            FrenzyModeLightController[] lightControllers = _frenzyModeFx.GetComponentsInChildren<FrenzyModeLightController>();
            foreach (FrenzyModeLightController lightController in lightControllers)
            {
                lightController.enabled = false;
            }
        }
    }

    public void PlayFreeSpinsAnimation()
    {
        PlayFrenzyFxParticles();
    }

    public void StopFreeSpinsAnimation()
    {
        StopFrenzyFxParticles();
    }

    private void AnimateWinareaParticles()
    {
        if (_winareaParticlesPrefab != null)
        {
            GameObject _winareaParticles = Instantiate(_winareaParticlesPrefab, _winareaPosition, Quaternion.identity) as GameObject;

            if (_winareaParticles != null)
            {
                _winareaParticles.transform.parent = transform;
                Vector3 pos = _winareaParticles.transform.position;

                HOTween.To(_winareaParticles.transform, 0.4f, new TweenParms()
                    .Prop("localPosition", new Vector3(0, _height * _percent, pos.z))
                    .Ease(EaseType.Linear));
            }
        }
    }

    /// <summary>
    /// Does nothing while already blinking or when the bar is empty. Speed 0 plays at 0.8, speed 1
    /// at 1.2, and other values keep the previous playback speed.
    /// </summary>
    public void StartBlinking(int speed = 0)
    {
        if(!_isBlinking && _percent != 0)
        {
            _isBlinking = true;
            if(_blinkingParticles != null)
            {
                if(speed == 0)
                {
                    _blinkingParticles.playbackSpeed = 0.8f;
                }
                if(speed == 1)
                {
                    _blinkingParticles.playbackSpeed = 1.2f;
                }

                _blinkingParticles.Play();
            }
        }
    }

    public void StopBlinking()
    {
        if(_isBlinking)
        {
            _isBlinking = false;
            if(_blinkingParticles != null)
            {
                _blinkingParticles.Stop();
            }
        }
    }

    /// <summary>
    /// World position of the fill top. For example, percent 0.5 maps the local point (0, 255, 0).
    /// </summary>
    public Vector3 FillPosition()
    {
        return transform.TransformPoint(new Vector3(0, _height * _percent, 0));
    }

    #endregion
}
