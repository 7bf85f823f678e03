using UnityEngine;

// A count bubble: shown with the number while the count is above zero.
public class NotificationBadge : MonoBehaviour
{
	public GameObject _badge;
	public TextBoxProxy _text;

	public void SetBadgeNumber(int count)
	{
		if (_badge != null)
		{
			_badge.SetActive(count > 0);
		}
		if (_text != null)
		{
			_text.text = count > 99 ? "99+" : count.ToString();
		}
	}
}
