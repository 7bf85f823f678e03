using System.Text;
using UnityEngine;

// Extension methods on Transform.
public static class TransformExtensions
{
	// "Root/Child/Grandchild" of this transform, for logs
	public static string GetFullHierarchyPath(this Transform t)
	{
		StringBuilder sb = new StringBuilder(t.name);
		for (Transform p = t.parent; p != null; p = p.parent)
		{
			sb.Insert(0, p.name + "/");
		}
		return sb.ToString();
	}
}
