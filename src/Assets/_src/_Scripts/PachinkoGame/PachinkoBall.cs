/*
 * Drives a single pachinko ball from launch to removal. Launch places it and gives it a random
 * sideways push. Collision callbacks play particles and a speed-scaled sound until the ball is
 * caught. OnCollide, reached through PachinkoBallCollider when the ball enters a target trigger,
 * pays coins or refunds a ball. Destroy then freezes the ball, fades it out and unregisters it
 * from PachinkoGame.instance, whose _balls set and BallRemoved check decide when the round ends.
 * The _caught flag is the shared guard that makes every later collision, trigger and second
 * Destroy call do nothing.
 */
using UnityEngine;
using System.Collections;
using System;
using Holoville.HOTween;
public class PachinkoBall : MonoBehaviour 
{
	public const float BOUNCE_VOLUME_MIN = 35000f;
	public const float BOUNCE_VOLUME_MAX = 300000f;
	/// <summary>
	/// Squared relative speed between about 187 (sqrt of 35000) and about 548 (sqrt of 300000) maps
	/// to volume 0..1 in PlayCollisionSound.
	/// </summary>
	public const float BOUNCE_VOLUME_RANGE = (BOUNCE_VOLUME_MAX - BOUNCE_VOLUME_MIN);

	public Transform _t;

	public tk2dSprite _sprite;
	public SpriteRenderer _spriteSR;

	/// <summary>
	/// Set once by Destroy and never cleared; every callback checks it so a fading ball cannot
	/// score, refund or play effects again.
	/// </summary>
	public bool _caught;
	[HideInInspector]
	public Vector3 _lastTrackedPosition = Vector3.zero;
	/// <summary>
	/// Set in Awake; FixedUpdate removes any ball older than 20 seconds.
	/// </summary>
	public float _spawnTime;
	/// <summary>
	/// Counts consecutive stuck checks from PachinkoGame.FixedUpdate; three or more gets the ball
	/// removed.
	/// </summary>
	public int _sleepingCheckCounter;
	
	public Rigidbody _rb;
	public CapsuleCollider _coll;
	
	public Rigidbody2D _rb2D;
	public CircleCollider2D _collider;
	
	public void Awake()
	{
		_spawnTime = Time.time;
	}
	
	/// <summary>
	/// Physics is frozen and colliders are disabled before the fade so the ball cannot hit anything
	/// or trigger a target while fading.
	/// </summary>
	public IEnumerator Destroy()
	{
		// Only allow deletion once
		if (_caught)
		{
			yield break;
		}
		
		_caught = true;
		if (_rb != null)
		{
			_rb.isKinematic = true;
		}
		if (_coll != null)
		{
			_coll.enabled = false;
		}
		if (_rb2D != null)
		{
			_rb2D.isKinematic = true;
		}
		if (_collider != null)
		{
			_collider.enabled = false;
		}
		
		// The SpriteRenderer takes priority over the tk2d sprite; both expose a "color" property
		// that the tween drives to zero alpha over 0.5 seconds.
		Component target = null;
		if (_spriteSR != null)
		{
			target = _spriteSR;
		}
		else if (_sprite != null)
		{
			target = _sprite;
		}
		
		if (target != null)
		{
			Tweener tween = HOTween.To(target, 0.5f, new TweenParms()
					.Prop("color", new Color(1f, 1f, 1f, 0f))
					.Ease(EaseType.Linear)
					);
			yield return StartCoroutine(tween.WaitForCompletion());
		}
		else
		{
			// Without a sprite to fade, removal waits only one frame.
			yield return 1;
		}
		
		// Removal from _balls must come before BallRemoved, because that check ends the game only
		// once the set is empty.
		PachinkoGame.instance._balls.Remove(this);
		Destroy(gameObject);
		PachinkoGame.instance.BallRemoved();
	}
	
	/// <summary>
	/// The 3D body gets an instant horizontal velocity change between -50 and 50. The 2D body gets
	/// the same random value applied as a force with the default mode.
	/// </summary>
	public void Launch(Vector3 pos)
	{
		if (_rb != null)
		{
			_rb.position = pos;
			_rb.sleepThreshold = 10f;
			_rb.AddForce(new Vector3(UnityEngine.Random.Range(-1f, 1f) * 50f, 0f, 0f), ForceMode.VelocityChange);
		}
		
		if (_rb2D != null)
		{
			_rb2D.position = pos;
			_rb2D.AddForce(new Vector3(UnityEngine.Random.Range(-1f, 1f) * 50f, 0f));
		}
	}
	
	void OnCollisionEnter(Collision coll)
	{
		if (_caught)
		{
			return;
		}
		
		PlayCollisionParticles(coll.contacts[0].point);
		PlayCollisionSound(coll.relativeVelocity.sqrMagnitude);
	}
	
	void OnCollisionEnter2D(Collision2D coll)
	{
		if (_caught)
		{
			return;
		}
		
		Vector3 position = new Vector3(coll.contacts[0].point.x, coll.contacts[0].point.y, 0);
		PlayCollisionParticles(position);
		PlayCollisionSound(coll.relativeVelocity.sqrMagnitude);
	}

	/// <summary>
	/// On slow devices, or when no prefab is assigned, this does nothing. The spawned effect is
	/// parented to the game, its local z is forced to -10, and it is destroyed after duration plus
	/// start lifetime.
	/// </summary>
	void PlayCollisionParticles(Vector3 pos)
	{
		if (Brain._slowDevice == true)
		{
			return;
		}

		if (PachinkoGame.instance._ballCollisionParticlePrefab == null)
		{
			return;
		}

		GameObject obj = GameObject.Instantiate(PachinkoGame.instance._ballCollisionParticlePrefab) as GameObject;
		obj.transform.parent = PachinkoGame.instance._t;
		obj.transform.position = pos + new Vector3(0, 0, 1f);
		obj.transform.localPosition = obj.transform.localPosition.SetZ(-10f);

		ParticleSystem system = obj.GetComponent<ParticleSystem>();

		// Advancing the system by a tiny step with restart before Play starts it from a freshly
		// simulated state.
		system.Simulate(0.005f, true);
		system.Play(true);

		Destroy(obj, system.duration + system.startLifetime);
	}

	void PlayCollisionSound(float magnitude)
	{
		// Example: a squared speed of 167500 gives (167500 - 35000) / 265000 = 0.5. Anything below
		// 35000 is negative and stays silent. Lerp clamps values above 300000 to 1.
		float volume = (magnitude - BOUNCE_VOLUME_MIN) / (BOUNCE_VOLUME_RANGE);
		if (volume >= 0f)
		{
			AudioPlayer.instance.PlayRandomSoundEffect(AudioPlayer.instance._globalAudio._pachinkoPegHit, 0f, Mathf.Lerp(0f, 1f, volume));
		}
	}
	
	/// <summary>
	/// A target with _giveCoins and a bucket pays that bucket's multiplied value and plays its
	/// effects. Any other target refunds the ball through AddBall. Either way the ball is then
	/// destroyed.
	/// </summary>
	public void OnCollide(Transform t)
	{
		if (_caught)
		{
			return;
		}
		
		PachinkoTarget target = t.GetComponent<PachinkoTarget>();
		if(target._giveCoins && target._bucket != null)
		{
			PachinkoGame.instance.AddCoins(target._bucket._coinValueAfterMultiplier);
			PlayBucketParticles(target, t.position);
			PlayBucketSound(target);
			target._bucket.PlayHueShiftEffect();
		}

		else if(PachinkoGame.instance != null)
		{
			PachinkoGame.instance.AddBall();
		}

		StartCoroutine(Destroy());
	}

	void PlayBucketParticles(PachinkoTarget target, Vector3 position)
	{
		// Skip particle effects on slow devices.
		if (Brain._slowDevice == true)
		{
			return;
		}

		GameObject particlePrefab;

		// A bucket's own particle prefab overrides the game-wide default.
		if (target._bucket != null && target._bucket._ballInBucketParticlePrefab != null)
		{
			particlePrefab = target._bucket._ballInBucketParticlePrefab;
		}
		else
		{
			particlePrefab = PachinkoGame.instance._ballInBucketParticlePrefab;
		}
		
		GameObject obj = GameObject.Instantiate(particlePrefab) as GameObject;
		obj.transform.parent = PachinkoGame.instance._t;

		Vector3 pos = position;
		// The particles sit 5 units below the game root's z, regardless of the ball's own depth.
		pos.z = PachinkoGame.instance._t.position.z - 5f;

		obj.transform.position = pos;
		
		ParticleSystem system = obj.GetComponent<ParticleSystem>();
		
		system.Simulate(0.005f, true);
		system.Play(true);
		
		Destroy(obj, system.duration + system.startLifetime);
	}

	void PlayBucketSound(PachinkoTarget target)
	{
		FCSoundClip[] clips = AudioPlayer.instance._globalAudio._pachinkoBasketHit;
		if(clips.Length < 0)
		{
		}
		
		// 3 Clips, one for each basket.
		else if (clips.Length == 3)
		{
			// Enum order LOW=0, MEDIUM=1, HIGH=2 indexes the three clips.
			AudioPlayer.instance.PlaySoundEffect(clips[(int)target._bucket._bucketValue]);
		}
		
		// Otherwise pick a random clip.
		else
		{
			AudioPlayer.instance.PlayRandomSoundEffect(AudioPlayer.instance._globalAudio._pachinkoBasketHit);
		}		
	}
}
