/*
 * Draws one wheel slice. SetData labels it, and its trigger callbacks tell BonusWheel.instance
 * which slice the pointer last entered and left, which decides where the spin stops.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class BonusWheelSlice : MonoBehaviour
{
	public int _id
	{
		get;
		private set;
	}

	public TextBoxProxy _amountText;
	public Image _slice;
	public GameObject _jackpotObject;
	public Material _jackpotMaterial;

	public void SetData(int id, Color color, long amount, bool useJackpotMaterial = false)
	{
		_id = id;

		_slice.color = color;
		
		// -1 marks the jackpot slice, shown by _jackpotObject instead of a number.
		if (amount == -1)
		{
			_amountText.gameObject.SetActive(false);
			_jackpotObject.SetActive(true);
		}
		else
		{
			_jackpotObject.SetActive(false);

			List<int> numbers = new List<int>();

			// Digits are gathered lowest first and stacked top to bottom, so 250 becomes
			// "2\n5\n0"; 0 gives an empty label.
			while (amount >= 1)
			{
				numbers.Add((int)(amount % 10));
				amount /= 10;
			}

			string result = string.Empty;

			for (int i = numbers.Count - 1; i >= 0; i--)
			{
				result += (i == numbers.Count - 1 ? string.Empty : "\n") + numbers[i];
			}

			_amountText.text = result;

			if (useJackpotMaterial)
			{
				_amountText._tmProUGUI.fontMaterial = _jackpotMaterial;
			}
		}
	}

	void OnTriggerEnter2D(Collider2D other)
	{
		if (BonusWheel.instance != null)
		{
			BonusWheel.instance._lastHit = _id;
		}
	}

	void OnTriggerExit2D(Collider2D other)
	{
		if (BonusWheel.instance != null)
		{
			BonusWheel.instance._lastPass = _id;
		}
	}

}
