/*
 * Holds payline color arrays set in the Inspector and exposes the latest awakened instance through
 * the static instance field.
 */
using UnityEngine;

public class PaylineColors : MonoBehaviour
{
	private const float GOLDEN_RATIO = 0.618034f;

	public Color[] _colors;

	public Color[] _colors8;

	public bool _generateColors;

	public int _numColors = 30;

	public static PaylineColors instance;

	private void Awake()
	{
		instance = this;
	}
}
