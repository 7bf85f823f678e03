/*
 * Drives an instructions panel that opens and closes by scaling along x only. Awake collapses the
 * panel's width to zero and grows it back to its authored scale over 0.5 seconds. Closing
 * collapses the width again and raises OnClose once that tween finishes.
 */
using UnityEngine;
using System;
using FC;
using Holoville.HOTween;

namespace ProgressivePick
{
	[Serializable]
	public class InstructionsPrize
	{
		public string _name;
		[Multiline]
		public string _description;
		public tk2dSprite _icon;
	}
}

public class ProgressivePickInstructions : MonoBehaviour
{
	public TextBoxProxy _title;
	public TextBoxProxy _description;

	[Serializable]
	public struct PrizeDescriptionView
	{
		public TextBoxProxy _name;
		public TextBoxProxy _description;
		public tk2dSprite _icon;
	}

	public PrizeDescriptionView[] _prizeViews;

	/// <summary>
	/// Stops repeated presses from starting a second close tween and raising OnClose twice.
	/// </summary>
	private bool _closing;

	public event Action<ProgressivePickInstructions> OnClose;

	void Awake ()
	{
		var originalScale = transform.localScale;
		// Only x is zeroed, so the panel opens horizontally at its full height.
		var resetScale = new Vector3(0, originalScale.y, originalScale.z);
		transform.localScale = resetScale;
		HOTween.To(transform, 0.5f, new TweenParms().Prop("localScale", originalScale).OnComplete(() =>
		{

		}));
	}

	void CloseButtonPressed ()
	{
		if (!_closing)
		{
			_closing = true;
			var originalScale = transform.localScale;
			var tempScale = new Vector3(0, originalScale.y, originalScale.z);
			// Listeners are told only after the collapse completes, so they can remove the panel
			// without cutting its animation short.
			HOTween.To(transform, 0.5f, new TweenParms().Prop("localScale", tempScale).OnComplete(() =>
			{
				if (OnClose != null) OnClose(this);
			}));
		}
	}
}
