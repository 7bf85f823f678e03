/*
 * Loads the scene at build index _levelToLoad asynchronously as soon as the object starts, after
 * waiting for the end of the first frame, and copies the operation's progress into an optional
 * slider every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SceneLoadingController : MonoBehaviour {

	public int _levelToLoad = 1;
	public Slider _progressBar;

	AsyncOperation _asyncOp;

	// Use this for initialization
	void Start () {
		StartCoroutine(LoadALevel(_levelToLoad));
	}
	
	// Update is called once per frame
	void Update () {
		if(_progressBar != null && null != _asyncOp) {
			_progressBar.value = _asyncOp.progress;
		}
	}

	IEnumerator LoadALevel(int levelIndex) {
		yield return new WaitForEndOfFrame();

		_asyncOp = Application.LoadLevelAsync(levelIndex);
		yield return _asyncOp;
	}
}
