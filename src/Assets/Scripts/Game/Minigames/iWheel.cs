/*
 * Contract of a prize wheel minigame, signalling spin end through an event.
 */
using System;

public interface iWheel
{
	event Action OnSpinComplete;
	void Init(int[] prizes);
	void SetWinningSlice(int index);
	void Hide();
}
