/*
 * A dialog owned by a full-screen window, with a default height and a switch for its buttons.
 */
using UnityEngine;

public class ChildDialog : MonoBehaviour
{
	public FullScreenWindow _parent;
	
	public virtual float GetHeight()
	{
		return 250f;
	}
	
	public virtual void SetButtonStatus(bool status)
	{
		tk2dButton[] buttons = GetComponentsInChildren<tk2dButton>(false);
		
		for (int i = 0; i < buttons.Length; i++)
		{
			buttons[i].enabled = status;
		}
	}
}
