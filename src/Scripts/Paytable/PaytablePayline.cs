/*
 * Draws one numbered payline preview. Set shows only the child layout whose reel config matches,
 * writes the 1-based label, and tints the cells the line passes through.
 */
using UnityEngine;
using UnityEngine.UI;
using ZENLANIX;

public class PaytablePayline : MonoBehaviour 
{
	[System.Serializable]
	public class Layout
	{
		public SlotReelModel.ReelConfigId _config;

		public Image[] 			_parts;
		public Transform		_root;	
	}

	public Layout[]		_layouts;

	public Image 		_bg;
	public TextBoxProxy _text;

	[HideInInspector] 	public Transform 	_t;

	void Awake()
	{
		_t = transform;
	}

	public void Set(int index, SlotReelModel.ReelConfigId config, int[] pos, Color color)
	{
		Layout layout = null;

		// set layouts
		foreach (Layout l in _layouts)
		{
			if (l._config == config)
			{
				layout = l;
				l._root.gameObject.SetActive(true);
			}
			else
			{
				l._root.gameObject.SetActive(false);
			}
		}

		// When no layout matches the config, every root is already hidden at this point, and the
		// label and cells stay untouched.
		if (layout == null)
		{
			FC.Debug.LogError("Layout is null or not supported : " + config);
			return;
		}
		
		_text.text = index.ToString();

		// Only Config4x5 uses 4. Every other config uses 3.
		int x_size = 3;

		if (config == SlotReelModel.ReelConfigId.Default)
		{
			x_size = 3;
		}
		else if (config == SlotReelModel.ReelConfigId.Config4x5)
		{
			x_size = 4;
		}
		else if (config == SlotReelModel.ReelConfigId.Config3x3)
		{
			x_size = 3;
		}
		
		// The parts form groups of x_size. Part i has y = i / x_size and x = i % x_size, and it is
		// tinted when pos[y] equals x. For example, with x_size 3, part 4 gives y 1 and x 1, so it
		// is tinted if pos[1] is 1.
		for (int i = 0; i < layout._parts.Length; i++)
		{
			int y = i / x_size;
			int x = i % x_size;

			if (pos[y] == x)
			{
				layout._parts[i].color = color;
			}
		}
	}
}
