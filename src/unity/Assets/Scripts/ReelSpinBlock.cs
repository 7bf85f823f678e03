using UnityEngine;

// A piece of a reel's spin: a movement for a time, optionally cut short, with its sounds and effects.
public class ReelSpinBlock : MonoBehaviour
{
	public ReelSpinMovement _movement = ReelSpinMovement.Normal;
	public float _time;
	public bool _cut;
	public float _cutTime;
	public ReelSpinSFX[] _sfx = new ReelSpinSFX[0];
	public ReelSpinVFXConfiguration[] _vfxConfigs;
	public ReelSpinMovementConfiguration _configOverride;

	public bool HasCut()
	{
		return _cut || _cutTime > 0f;
	}
}
