/*
 * When this object awakes, it hands its serialized entries to the SymbolLandAnimation singleton,
 * or logs an error if that singleton is not set. The singleton's Awake must therefore run first.
 */
using System.Collections.Generic;
using UnityEngine;

public class SymbolLandAnimationContainer : MonoBehaviour
{
	public List<SymbolLandAnimation.AnimationEntry> _animations = new List<SymbolLandAnimation.AnimationEntry>();
	
	void Awake()
	{
		if(SymbolLandAnimation.instance != null)
		{
			SymbolLandAnimation.instance.NewDataLoaded(_animations);
		}
		else
		{
			FC.Debug.LogError("SymbolLandAnimation not created.");
		}
	}
}
