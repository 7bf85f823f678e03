/*
 * Base for level-up animations: all four hooks are empty virtuals, and WaitForShowingResult ends
 * at once.
 */
using System.Collections;
using UnityEngine;

public class LevelUpAnimationBase : MonoBehaviour
{
	public virtual void StartAnimation()
	{
		
	}
	
	public virtual IEnumerator WaitForShowingResult()
	{
		yield break;
	}

    public virtual void FinalizeAnim() {
    }

    public virtual void Advance() {
    }
}
