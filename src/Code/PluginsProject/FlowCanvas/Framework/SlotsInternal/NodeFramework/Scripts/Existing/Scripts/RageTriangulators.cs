/*
 * Declares an interface whose Triangulate maps an array of 2D vertices to an int array.
 */
using UnityEngine;

public interface IRageTriangulator {
	int[] Triangulate(Vector2[] verts);
}
