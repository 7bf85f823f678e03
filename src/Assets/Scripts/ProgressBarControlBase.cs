using UnityEngine;

// A progress bar a model drives: a value inside a range.
public abstract class ProgressBarControlBase : MonoBehaviour
{
	public abstract void SetValueRange(float minVal, float maxVal);

	public abstract void SetValue(float value, bool immediate = false);

	// The bar was moved under another parent (e.g. the top bar was rebuilt).
	public virtual void OnReParent()
	{
	}
}
