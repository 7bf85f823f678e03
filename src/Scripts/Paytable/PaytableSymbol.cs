/*
 * Fills one pay table cell. LoadSymbol shows a single symbol's art and name, and LoadGroup shows a
 * payout table entry with its icon hidden. Both then pass a pay list to SetPayouts and apply
 * compact scaling. A symbol's payouts come from its custom hints when it has any, otherwise from
 * the spin resolver's payout table for its value. The text is written once from the current bet,
 * so it follows a bet change only when the cell is loaded again.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

// A symbol (or a symbol group) on a pay table page: its art, name and what it pays at the current bet.
public class PaytableSymbol : MonoBehaviour
{
	public Image _icon;
	public TextBoxProxy _name;
	public TextBoxProxy _payouts;
	public float _compactScale = 0.75f;

	public void LoadSymbol(Symbol symbol, bool compact, bool expanding, bool showPayouts, bool showName, bool showAllPayouts)
	{
		if (_icon != null)
		{
			_icon.sprite = symbol._art;
		}
		SetName(showName, expanding ? symbol._name + " (expanding)" : symbol._name);

		float[] pays = null;
		// Custom hints take priority only when they hold at least one pay; a null or empty array
		// falls through to the payout table, and a missing table entry gives null pays, which
		// hides the payout text.
		if (symbol._paytableHints != null && symbol._paytableHints._customPayouts != null && symbol._paytableHints._customPayouts.Length > 0)
		{
			pays = symbol._paytableHints._customPayouts;
		}
		else
		{
			PayoutTable.Entry entry = SlotMachine.instance._model._spinResolver._payoutTable.GetPayout(symbol._value);
			pays = entry != null ? entry._payouts : null;
		}
		SetPayouts(showPayouts, pays, showAllPayouts);
		SetCompact(compact);
	}

	public void LoadGroup(PayoutTable.Entry entry, bool compact, bool expanding, bool showPayouts, bool showName, bool showAllPayouts)
	{
		if (_icon != null)
		{
			_icon.gameObject.SetActive(false);
		}
		SetName(showName, entry._source._name);
		SetPayouts(showPayouts, entry._payouts, showAllPayouts);
		SetCompact(compact);
	}

	private void SetName(bool show, string name)
	{
		if (_name != null)
		{
			_name.gameObject.SetActive(show);
			_name.text = name;
		}
	}

	// one line per number of symbols, from 5 down, in coins at the current bet
	private void SetPayouts(bool show, float[] pays, bool showAll)
	{
		if (_payouts == null)
		{
			return;
		}
		_payouts.gameObject.SetActive(show && pays != null);
		if (pays == null)
		{
			return;
		}
		SlotMachineModel model = SlotMachine.instance._model;
		PaylineResult scale = new PaylineResult(model);
		StringBuilder sb = new StringBuilder();
		// pays[count - 1] is the pay for count symbols. With pays {0, 0, 2, 5, 10} and showAll
		// false, the lines are written for 5, 4 and 3, highest first; with showAll true, counts 2
		// and 1 are also checked but skipped because their pays are zero.
		for (int count = pays.Length; count >= (showAll ? 1 : 3); count--)
		{
			if (pays[count - 1] > 0f)
			{
				// Each pay is normalized by PaylineResult and then scaled by the current bet, and
				// the result is printed as whole coins with group separators.
				double coins = scale.NormalizePayout(pays[count - 1]) * model.GetBetAmount();
				sb.AppendFormat("{0} - {1:N0}\n", count, coins);
			}
		}
		// Drops the newline after the last line; the text is empty when no pay in range is
		// positive.
		_payouts.text = sb.ToString().TrimEnd('\n');
	}

	private void SetCompact(bool compact)
	{
		// A false flag leaves the transform's scale as it is.
		if (compact)
		{
			transform.localScale = Vector3.one * _compactScale;
		}
	}
}
