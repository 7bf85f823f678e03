/*
 * Pops a multiplier label in and then removes its object. AnimateX shows "x{n}" through the text
 * box when one is set; otherwise it shows the animation root whose name equals that string. Both
 * paths scale in from zero over half a second with a bounce, then move or wait for two seconds
 * before the object is destroyed. On the text path, destruction depends on _autoDestruct.
 */
using UnityEngine;
using Holoville.HOTween;

public class WildsMultiplierAnimation : MonoBehaviour {
  public TextBoxProxy text;
  public Transform[] _animationRoots;
  public FCSoundClip _sound;

  public bool _autoDestruct = true;

  [HideInInspector]
  public Transform _t;

  void Awake() {
    _t = transform;
  }

  public void AnimateX(int multiplier, bool modifyPosition = true) {
    string str = string.Format("x{0}", multiplier);
    if (text != null) {
      Animate(str, modifyPosition);
    } else {
      AnimateByName(str);
    }
  }

  public void Animate(string str, bool modifyPosition = true) {
    if (text != null) {
      text.gameObject.SetActive(true);
      text.text = str;
    }

    for (int i = 0; i < _animationRoots.Length; i++) {
      _animationRoots[i].gameObject.SetActive(false);
    }

    HOTween.From(_t, 0.5f, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.EaseOutBounce));
    if (modifyPosition) {
      HOTween.To(_t, 2f, new TweenParms().Prop("localPosition", new Vector3(0, 50, 0), true).Delay(0.5f).OnComplete(() => { 
        if (_autoDestruct) {
          Destroy(gameObject, 0.2f);
        }
      }));
    } else {
      if (_autoDestruct) {
        // Matches the total time of the moving path: the 0.5 s scale-in, the 2 s move and the 0.2
        // s destroy delay.
        Destroy(gameObject, 0.5f + 2f + 0.2f);
      }
    }

    if (_sound._audioClip != null) {
      AudioPlayer.instance.PlaySoundEffect(_sound);
    }
  }

  public void AnimateByName(string name) {
    if (text != null) {
      text.gameObject.SetActive(false);
    }

    Transform active = null;
    for (int i = 0; i < _animationRoots.Length; i++) {
      // Hides every root except the one named like the label, for example "x3"; with no match,
      // nothing plays and the object is not destroyed here.
      if (_animationRoots[i].name == name) {
        active = _animationRoots[i];
      } else {
        _animationRoots[i].gameObject.SetActive(false);
      }
    }

    if (active != null) {
      if (_sound._audioClip != null) {
        AudioPlayer.instance.PlaySoundEffect(_sound);
      }
      active.gameObject.SetActive(true);
      HOTween.From(active.transform, 0.5f, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.EaseOutBounce));

      // The relative move by zero holds the label still for two seconds after the scale-in, then
      // destroys the object regardless of _autoDestruct.
      HOTween.To(active.transform, 2f, new TweenParms().Prop("localPosition", new Vector3(0, 0, 0), true).Delay(0.5f).OnComplete(() => {
        Destroy(gameObject, 0.2f);
      }));
        HOTween.To(active, 0.5f, new TweenParms().Prop("color", new Color(0, 0, 0, 0)).Delay(2));
    }
  }
}
