// Stand-in of UnityEngine.LayerMask: a bit mask of layers, with Unity's built-in layer names and the game's user layers (8-12).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		int m_Mask;
		static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Reels", "Symbols", "ReelsOverlay", "Treasure", "svUI" };
		public int value { get { return m_Mask; } set { m_Mask = value; } }
		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }
		public static string LayerToName(int layer) { return layer >= 0 && layer < s_Names.Length ? s_Names[layer] : ""; }
		public static int NameToLayer(string layerName) { for (int i = 0; i < s_Names.Length; i++) if (s_Names[i] == layerName && layerName != "") return i; return -1; }
	}
}
