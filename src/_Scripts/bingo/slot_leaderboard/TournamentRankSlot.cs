/*
 * Fills one row of the ranking screen from a leaderboard entry. With no Facebook id it uses the
 * guest sprite; otherwise it downloads a photo through a download component added once. It also
 * writes the formatted figures and highlights the background for the current player.
 */
using UnityEngine;
using UnityEngine.UI;

public class TournamentRankSlot : MonoBehaviour 
{
	public TextBoxProxy _rank;
	public TextBoxProxy _name;
	public TextBoxProxy _points;
	public TextBoxProxy _winnings;
	public TextBoxProxy _xp;
	
	public Image _icon;
	public RawImage _fbImage;
	public Sprite[] _iconList;
	
	public Image _bgImage;
	public Sprite _normalBg;
	public Sprite _highlightedBg;

	public void SetData(LeaderboardRank data)
	{
		if (string.IsNullOrEmpty(data.f))
		{
			_icon.sprite = TournamentDataManagerModel.GetGuestSprite(data.g);
		}
		else
        {
			FCQuadSpriteDownload quadDl = GetComponent<FCQuadSpriteDownload>();
			if (quadDl == null)
			{
				quadDl = gameObject.AddComponent<FCQuadSpriteDownload>();
				quadDl._image = _fbImage;
			}
			quadDl.DownloadAndReplaceExternalTextureCacheToMemory(TournamentGameUiFCE.GetFacebookPicFilename(data.f, false));
        }

		// Shown as r plus one, so an entry with r of 0 reads 1.
		_rank.text = (data.r + 1).ToString();
		_name.text = data.n;
		_points.text = data.s.ToString("N0");
        _winnings.text = data.p.ToString("N0");		// Winnings based on payout
		_xp.text = data.x.ToString("N0");

		_bgImage.sprite = data.IsCurrentPlayer() ? _highlightedBg : _normalBg ;
	}
}
