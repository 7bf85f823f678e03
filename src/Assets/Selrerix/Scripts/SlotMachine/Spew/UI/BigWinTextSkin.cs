/*
 * Holds the big-win panel's scene references and picks a label whose win range contains a given
 * value. Labels are picked from either the normal or the free-spins array. ShowBonusGems swaps the
 * normal panel for the gem panel once gem text is set.
 */
using UnityEngine;

public class BigWinTextSkin : MonoBehaviour {	

	[System.Serializable]
	public class RangedLabel {
		public Transform _instantiatedObjectPrefab;
		public tk2dSprite _label;
		public Transform _labelTransform;
		/// <summary>
		/// A value of -1 for _begin or _end leaves that side of the range open.
		/// </summary>
		public int _begin = -1;
		public int _end = -1;

		public Vector2 _bannerPosition = new Vector2(0.5f, 0.5f);

		[System.Serializable]
		public class DecorationSettings {
			public Transform _transform;
			public bool _visible = true;
		}


	}

	public bool _generic;

	public RangedLabel[] _labels;
	public RangedLabel[] _freeSpinsLabels;
	public RangedLabel _specificLabel;

	public bool _useFader = false;

	public GameObject _normalPanel;
	public GameObject _gemPanel;

	public TextBoxProxy _creditText;
	public TextBoxProxy _gemCreditText;
	public TextBoxProxy _messageBox;
	public TextBoxProxy _gemText;

	public RangedLabel GetRangedLabel(double winWager){
		return GetRangedLabelFromLabels (winWager, _labels);
	}

	public RangedLabel GetRangedFreeSpinsLabel (double winWager){
		return GetRangedLabelFromLabels (winWager, _freeSpinsLabels);
	}

	/// <summary>
	/// Takes the first label in array order whose range holds the win, and returns null if none
	/// does or the array is empty. The range includes _begin but not _end. For example, with begin
	/// 10 and end 20, a win of 19.9 matches and a win of 20 does not. With begin 10 and end -1, any
	/// win of 10 or more matches.
	/// </summary>
	private RangedLabel GetRangedLabelFromLabels(double winWager,  RangedLabel[] labels){
		foreach (RangedLabel rangedLabel in labels) {
			
			// First: Is the wager >= begin?
			bool beginTest = false;
			if (rangedLabel._begin == -1) {
				beginTest = true;
			}else if (winWager >= rangedLabel._begin) {
				beginTest = true;
			}

			// Second: Is the wager < end?
			bool endTest = false;
			if (beginTest) {
				if (rangedLabel._end == -1) {
					endTest = true;
				}else if (winWager < rangedLabel._end) {
					endTest = true;
				}
			}

			if (beginTest && endTest) {
				return rangedLabel;
			}
		}

		return null;
	}

	#region Bonus Gems
	public void ShowBonusGems(string text) {
		// Only when gem text is wired are the text set and the panels swapped; otherwise nothing
		// changes.
		if (_gemText != null) {
			_gemText.text = text;
			_normalPanel.SetActive(false);
			_gemPanel.SetActive(true);
		}
	}
	#endregion
}
