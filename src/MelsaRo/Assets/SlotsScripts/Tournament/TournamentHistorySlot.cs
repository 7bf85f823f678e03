/*
 * Fills one history row from a TournamentUserScore: prizes and score with thousands separators, a
 * rank text, and a downloaded theme icon. Each tk2d text is committed after it is set so its mesh
 * updates, and each SetData call adds another icon child.
 */
using UnityEngine;

public class TournamentHistorySlot : MonoBehaviour 
{
	public tk2dTextMesh _themeName;
	public tk2dTextMesh _rankText;
	public tk2dTextMesh _xpText;
	public tk2dTextMesh _coinText;
	public tk2dTextMesh _pointsText;
	public tk2dSprite _themeIconHolder;

	FCQuadSpriteDownload _themeIcon;

	public void SetData (TournamentUserScore data)
	{
		_xpText.text = data.xpPrize.ToString("N0");
		_xpText.Commit();

		_coinText.text = data.coinPrize.ToString("N0");
		_coinText.Commit();
		
		_pointsText.text = data.score.ToString("N0");
		_pointsText.Commit();
		
		// Passes the stored rank plus one, so a stored 0 goes in as 1.
		_rankText.text = TournamentDataManagerModel.GetEndedRank(data.rank + 1, true);
		_rankText.Commit();

		// theme icon
		string theme = Tournament.GetThemeFromKey (data.key);
		GameObject iconGO = new GameObject ("downloaded theme icon");
		this._themeIcon = iconGO.AddComponent<FCQuadSpriteDownload> ();
		this._themeIcon.DownloadAndReplaceInternalTextureCacheToDisk (TournamentDataManagerModel.IconFilenameForTheme (theme), DownloadRequestSource.TournamentsHistory, null);
		this._themeIcon.transform.parent = transform;
	}
}
