using System;

// A window that FullScreenWindow keeps on its stack of shown windows.
public interface iWindow
{
	void Hide();
	void HideImmediately();
	void SetBlackStatus(bool status);
	bool StillShowTopBar();
	bool CanCloseFromBlackClick();
	bool Shown();
	void AddOnCloseCallback(Action cb);
	bool IsBlackEnabled();
	void LostFocus();
	void GainedFocus();
}
