/*
 * Drives one avatar row on the tournament leaderboard. SetData fills the rank, the score and
 * either the guest sprite or a downloaded Facebook photo, and marks the current player's
 * background. SetScore updates the score text and, unless told not to, plays a scale bounce that
 * brings the row forward in depth until it finishes. _bouncing stops bounces from overlapping.
 */
using UnityEngine;
using UnityEngine.UI;
using Holoville.HOTween;

public class TournamentSlotUi : MonoBehaviour 
{
	public TextBoxProxy _rankText;
	public TextBoxProxy _coinsText;

	// This is the player icon displayed in the background, probably going to want to override
	// with their fb image if availble
	public Image _playerPicture;
	public RawImage _fbPicture;
	public Image _avatar;

	public Image _avatarBgGreen;
	public Image _avatarBgBlue;	
	
	public AnimationCurve _bounceCurve;
	private LeaderboardRank _data;
	private bool _bouncing;

	private RectTransform _rt;
	/// <summary>
	/// Position of this row among its siblings.
	/// </summary>
	public int _currentIndex { get { return _rt.GetSiblingIndex(); } }
	
	/// <summary>
	/// Starts true so the first data for the current player writes the score; later current-player
	/// updates leave the score text to SetScore.
	/// </summary>
	private bool _wasOtherPlayer = true;


	public void Awake()
	{
		_rt = GetComponent<RectTransform>();
		SetRank(0);
	}
	
	public void SetData(LeaderboardRank data, int index)
	{
		_data = data;
		SetRank(data.r);
		 
		if (!data.IsCurrentPlayer() || _wasOtherPlayer)
		{
			_coinsText.text = data.s.ToString("N0");
		}

		if (data.IsCurrentPlayer())
		{
			_avatarBgBlue.sprite = _avatarBgGreen.sprite;
			_wasOtherPlayer = false;
		}
		else
		{
			_wasOtherPlayer = true;
		}
        _playerPicture.sprite = TournamentDataManagerModel.GetGuestSprite(data.g);

		if(!string.IsNullOrEmpty(data.f))
		{
			_fbPicture.gameObject.SetActive(true);
			_playerPicture.gameObject.SetActive(false);

			FCQuadSpriteDownload quadDl = GetComponent<FCQuadSpriteDownload>();
			if (quadDl == null)
			{
				quadDl = gameObject.AddComponent<FCQuadSpriteDownload>();
				quadDl._image = _fbPicture;
			}
			quadDl.DownloadAndReplaceExternalTextureCacheToMemory(TournamentGameUiFCE.GetFacebookPicFilename(data.f, false));
		}
	}

	public Transform GetPointsHitTransform()
	{
		return _avatar.transform;
	}
	
	public bool IsCurrentPlayer()
	{
		return _data.IsCurrentPlayer();
	}
	
	public float GetHeight()
	{
		return 67.8f;
	}
	public float GetWidth()
	{
		return 85.0f;
	}

	/// <summary>
	/// Ranks above zero are shown with group separators and reveal the guest picture. Zero or below
	/// shows Loading and hides it, which is the state Awake sets.
	/// </summary>
	public void SetRank(double rank)
	{
		if (rank > 0)
		{
			_rankText.text = rank.ToString("N0");
			_playerPicture.gameObject.SetActive(true);
		}
		else
		{
			_rankText.text = "Loading";
			_playerPicture.gameObject.SetActive(false);
		}
	}

	public void SetScore(double score, bool bounce = true)
	{
		_coinsText.text = score.ToString("N0");
		if (bounce && !_bouncing && transform != null)
		{
			// Moves the row to z -10 during the 0.4 second scale tween toward 1.3, then back to z
			// -1 on completion.
			_bouncing = true;
			Vector3 temp = transform.localPosition;
			temp.z = -10f;
			transform.localPosition = temp;
			HOTween.To	(
				transform,
				0.4f,
				new TweenParms().Prop(
					"localScale",
					new Vector3(1.3f, 1.3f, 1f),
					false
				).Ease(_bounceCurve).
				OnComplete(() => {
					Vector3 temp2 = transform.localPosition;
					temp2.z = -1f;
					transform.localPosition = temp2;
					_bouncing = false; 
				}));
		}
	}

	public void ConnectedToFacebook(string fbId)
	{
	}

	// Called from the TournamentSlider UiController
	public void SetGuestPicture(string guestPicture)
	{
	}

	public void ShowFacebookIcon(string fbId)
	{
	}


	public LeaderboardRank Data()
	{
		return _data;
	}
}
