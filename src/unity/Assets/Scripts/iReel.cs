using System.Collections.Generic;

// A reel the ReelSpinManager can drive: the 2d reel (SlotReelDistance) or the 3d one (Reel3dController).
public interface iReel
{
	int GetCurrentReelIndex();
	int GetFinalReelIndex();
	int GetLengthOfReel();
	void ReelHasStarted();
	void ReelHasStopped();
	void SetPosition(int position);
	void SetReelVFX(List<ReelSpinVFXConfiguration> vfx);
	void Spin(float percentSymbolDistance);
}
