/*
 * Small extension helpers for UnityEngine Vector2 and Vector3: component-wise products, conversion
 * between the two, zero and infinity tests, single-component replacement and function application.
 * Vectors are structs, so every helper returns a new value and leaves the receiver unchanged.
 */
using System;
using UnityEngine;

public static class VectorExtensions {

    /// <summary>
    /// Component-wise product, so (2, 3) times (4, 5) gives (8, 15).
    /// </summary>
    public static Vector2 Multiply(this Vector2 v1, Vector2 v2) {
        return new Vector2(v1.x*v2.x, v1.y*v2.y);
    }
    
    public static Vector3 Multiply(this Vector3 v1, Vector3 v2) {
        return new Vector3(v1.x*v2.x, v1.y*v2.y, v1.z*v2.z);
    }
    
    /// <summary>
    /// z defaults to 0, so (1, 2) becomes (1, 2, 0).
    /// </summary>
    public static Vector3 ToVector3(this Vector2 v, float z = 0.0f) {
        return new Vector3(v.x, v.y, z);
    }
    
    /// <summary>
    /// Drops z.
    /// </summary>
    public static Vector2 ToVector2(this Vector3 v) {
        return new Vector2(v.x, v.y);
    }
    
    /// <summary>
    /// Exact comparison: 0.0001 does not count, while -0 does.
    /// </summary>
    public static bool HasZero(this Vector2 v) {
        return v.x == 0 || v.y == 0;
    }
    
    public static bool HasZero(this Vector3 v) {
        return v.x == 0 || v.y == 0 || v.z == 0;
    }
    
    /// <summary>
    /// Only infinities count; a NaN component returns false.
    /// </summary>
    public static bool HasInf(this Vector2 v) {
        return (float.IsInfinity(v.x) || float.IsInfinity(v.y));
    }
    
    public static bool HasInf(this Vector3 v) {
        return (float.IsInfinity(v.x) || float.IsInfinity(v.y) || float.IsInfinity(v.z));
    }
    
    /// <summary>
    /// Returns a copy with x replaced; the result must be assigned, since the receiver does not
    /// change.
    /// </summary>
    public static Vector3 SetX(this Vector3 v, float x) {
        return new Vector3(x, v.y, v.z);
    }
    
    public static Vector3 SetY(this Vector3 v, float y) {
        return new Vector3(v.x, y, v.z);
    }
    
    public static Vector3 SetZ(this Vector3 v, float z) {
        return new Vector3(v.x, v.y, z);
    }
    
    /// <summary>
    /// Applies f to the vector, which lets transformations chain.
    /// </summary>
    public static Vector3 Map(this Vector3 v, Func<Vector3, Vector3> f) {
        return f(v);
    }

    public static Vector2 SetX(this Vector2 v, float x) {
        return new Vector2(x, v.y);
    }
    
    public static Vector2 SetY(this Vector2 v, float y) {
        return new Vector2(v.x, y);
    }

    public static Vector2 Map(this Vector2 v, Func<Vector2, Vector2> f) {
        return f(v);
    }
}
