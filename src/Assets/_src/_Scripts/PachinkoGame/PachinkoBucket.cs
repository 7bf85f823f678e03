/*
 * Holds a bucket's base coin value, its tier, its hue-shift sprites and its particle override.
 * PachinkoGame.SetBucketValue writes the bet-scaled payout here through SetCoinValue, and
 * PachinkoBall reads _coinValueAfterMultiplier when a ball lands. Because of ExecuteInEditMode,
 * Start also runs in the editor and re-applies child depths.
 */
using System;
using UnityEngine;


[ExecuteInEditMode]
public class PachinkoBucket : PachinkoPegGroupObject 
{
	public enum BucketValue
	{
		LOW,
		MEDIUM,
		HIGH
	}
	public float _coinValue;
	public BucketValue _bucketValue;
	public tk2dSprite _top;
	public tk2dSprite _bottom;
	public tk2dFcHueShift _frontHue;
	public tk2dFcHueShift _backHue;
	[HideInInspector]
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble _coinValueAfterMultiplier;
	public TextBoxProxy _coinValueText;
	public GameObject _ballInBucketParticlePrefab;
	public Color _bucketTintColor;
	
	public override void Awake() 
	{
		base.Awake();
	}
	
	void Start()
	{
		Transform front = _t.FindChild("front");
		Transform numCoins = _t.FindChild("num coins");
		// Children are found by exact name; without a "front" child nothing is adjusted.
		float frontZ = -190f;
		
		if (front == null)
		{
			return;
		}
		
		if (numCoins == null)
		{
			// Sideways variant
			frontZ = -191;
		}
		
		Vector3 lp = front.localPosition;
		lp.z = frontZ;
		front.localPosition = lp;
		
		//Fixes buckets overriding Num Coin Text depth
		if (numCoins != null)
		{
			lp = numCoins.localPosition;
			lp.z = -200f;
			numCoins.localPosition = lp;
		}
	}

	public void SetCoinValue(double val)
	{
		_coinValueAfterMultiplier = val;
		if (_coinValueText != null)
		{
			// The label shows the value rounded to a whole number with group separators; the
			// stored value keeps its fractions.
			_coinValueText.text = Math.Round(val).ToString("N0");
		}
	}

	internal void PlayHueShiftEffect()
	{
		if(_backHue != null && _frontHue != null)
		{
			// The hue shift only runs when both the front and back components are assigned.
			_backHue.Animate(1.0f, 1);
			_frontHue.Animate(1.0f, 1);
		}
	}

}
