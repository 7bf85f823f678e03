/*
 * Runs the loading screen. It shows and sizes the logo, loads the target scene asynchronously
 * while a progress bar tracks it, and keeps itself and its camera alive across the scene change.
 * Awake records the load start time, builds the progress bar, creates the audio player and starts
 * the attribution SDK. After LoadingComplete, it enables the game's audio listener, destroys the
 * loading camera, fades out the background, bar and logo, then destroys itself and starts the
 * game's loaded animations.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class LoadingBackgroundController : MonoBehaviour
{
    public static LoadingBackgroundController _instance;

    // GUI
    public UnityEngine.UI.Image _loadingBG = null;
    public UnityEngine.UI.Image _logoImage = null;
    public UnityEngine.UI.Slider _progressBarPrefab = null;
    public UnityEngine.UI.Slider _progressBarClassicPrefab = null;
    public RectTransform _sliderRoot = null;
    private UnityEngine.UI.Slider _progressBar = null;
    private UnityEngine.UI.Image[] _colorableParts = new UnityEngine.UI.Image[0];
    public GameObject _logo;
    private LogoAnimator _logoAnimator;


    // Camera
    public GameObject _camera = null;

    // Scene Loading
    private AsyncOperation _asyncOp = null;

    //Fade Effect
    public float _fadeTime = 0.5f;

    public int _levelToLoad = 1;

    public float _logoHeightPhone = 831f;
    public float _logoHeightTablet = 512f;
    public float _spineLogoScaleTablet = 0.7f;

    void Awake () {
        _instance = this;

        // record the starting time for the actual game initialization as separated from the loading screen
	    Brain._gameStartLoadingTime = Time.time;

        // The classic prefab is the one instantiated. The bar is built only once, and its images
        // are stored so the fade can change them too.
        UnityEngine.UI.Slider prefabToUse = _progressBarPrefab;
        
        prefabToUse = _progressBarClassicPrefab;
        if(_progressBar == null && prefabToUse != null) {
            _progressBar = (UnityEngine.UI.Slider)Instantiate(prefabToUse);
            if(_progressBar != null) {
                _progressBar.transform.SetParent(_sliderRoot, false);
                _colorableParts = _progressBar.GetComponentsInChildren<UnityEngine.UI.Image>();
            }
        }

        Object audioPlayer = Resources.Load("AudioPlayer");
        Instantiate(audioPlayer);

        // Initialize Adjust
        var adjustConfig = new com.adjust.sdk.AdjustConfig("YOUR_ADJUST_APP_TOKEN", com.adjust.sdk.AdjustEnvironment.Production);
        adjustConfig.setAttributionChangedDelegate(FCAttribution.AdjustAttributionCallback, "Adjust");
        com.adjust.sdk.Adjust.start(adjustConfig);
    }

    void Start () {
        // A width-to-height ratio of 1.5 or more counts as a phone. For example, 1920x1080 gives
        // about 1.78 and uses the phone height, while 2048x1536 gives about 1.33 and uses the
        // tablet height. Only the logo height changes; its width keeps its current value.
        var screenRatio = (float)Screen.width / (float)Screen.height;
        bool isPhone = false;
        if (screenRatio >= 1.5) {
            isPhone = true;
        }
        _logoImage.sprite = Resources.Load<Sprite>("logo");
        float targetHeight;
        if (isPhone) {
            targetHeight = _logoHeightPhone;
        } else {
            targetHeight = _logoHeightTablet;
        }

        _logoImage.rectTransform.sizeDelta = new Vector2(_logoImage.rectTransform.sizeDelta.x, targetHeight);

        DOTween.To(() => _logoImage.color, x => _logoImage.color = x, Color.white, 0.3f);

        // Both are kept across the scene load, so the loading screen stays on screen until
        // FadeBackground removes it.
        DontDestroyOnLoad(this);
        DontDestroyOnLoad(_camera);
        StartCoroutine (LoadALevel (_levelToLoad));
    }

	void Update(){
        if (_asyncOp != null && !_asyncOp.isDone && _progressBar != null) {
			SetProgress(_asyncOp.progress);
		}
	}

    /// <summary>
    /// Waits for the end of the current frame, then starts the scene load. Update reads _asyncOp
    /// from then on to drive the bar.
    /// </summary>
    IEnumerator LoadALevel(int levelIndex) {
        yield return new WaitForEndOfFrame();
        _asyncOp = Application.LoadLevelAsync(levelIndex);
        yield return _asyncOp;
    }

    public void SetProgress(float progress) {
        if(_progressBar != null) {
            _progressBar.value = progress;
        }
    }

    public void LoadingComplete () {
        FadeBackground();
    }

    // Fading
    public void FadeBackground ()
    {
        // Re-enable the audio listener for the sounds
        Brain.instance.gameObject.GetComponent<AudioListener>().enabled = true;

        Destroy(_camera);
        _camera = null;

        StartCoroutine (FadeBackgroundCoroutine());
    }

    IEnumerator FadeBackgroundCoroutine ()
    {
        // Without a background image, the fade is skipped and the teardown below runs immediately.
        if (_loadingBG != null)
        {
            while (_loadingBG.color.a > 0.0f)
            {
                Color tempColor = _loadingBG.color;
                // Alpha drops by deltaTime/_fadeTime each frame, so starting from 1 it reaches 0
                // in about _fadeTime seconds. At the default of 0.5 that is about 30 frames at 60
                // fps. The same color, including its RGB, is copied onto the bar parts and the
                // logo.
                tempColor.a -= 1.0f / _fadeTime * Time.deltaTime;
                _loadingBG.color = tempColor;

                foreach(UnityEngine.UI.Image part in _colorableParts) {
                    part.color = tempColor;
                }

                _logoImage.color = tempColor;

                yield return new WaitForEndOfFrame();
            }
        }

		_logoImage = null;

		// Destroy takes effect at the end of the frame, so the UiManager calls below still run.
		Destroy(gameObject);

		UiManager.instance.PlayGameLoadedAnimations();

		UiManager.instance.UnloadAssets(1f, true);
    }

}
