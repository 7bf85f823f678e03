/*
 * Runs a ring of CasinoLight objects through patterned light effects. Reset must come first, since
 * AddLights and the Initialize methods add to lists that Reset creates; StartEffects then shows
 * the effect at _currentEffectNum. Each frame past updateTime, Update either advances the pattern
 * by one step through SetLights or, once the step or time limit is passed, switches to a random
 * effect with a different name. StartLightEffect jumps straight to a named effect.
 */
using UnityEngine;
using System.Collections.Generic;

public class LightController : MonoBehaviour
{
	public List<CasinoLight> _lights;
	public bool _updating = false;

	private List<LightEffect> _lightEffects;
	private List<LightEffect> _specialLightEffects;
	private LightEffect _currentEffect;
	private float _lightSettingTimer;
	private float _lightUpdateTimer;
	private int _currentEffectNum = 0;

	private int _effectCounter = 0;
	private int _effectCounterTwo = 0;
	private int _numLights = 0;

	/// <summary>
	/// updateTime is the number of seconds between steps, numberOfUpdates caps steps (0 means no
	/// cap), and timeDuration caps seconds, counted only above 0.1.
	/// </summary>
	public struct LightEffect
	{
		public LightEffectName name;
		public float timeDuration;
		public float updateTime;
		public int numberOfUpdates;
	}

	public enum LightEffectName
	{
		SLOW_FLASH,
		FAST_FLASH,
		FOUR_LONG_LINES,
		FOUR_LONG_LINES_BACK,
		EIGHT_SMALL_LINES,
		EIGHT_SMALL_LINES_BACK,
		SLOW_FLASH_ALTERNATE
	}

	void Start()
	{
	}

	void Update()
	{
		_lightSettingTimer += Time.deltaTime;
		_lightUpdateTimer += Time.deltaTime;

		if(_lightEffects != null)
		{
			if(_updating)
			{
				if(_lightUpdateTimer > _currentEffect.updateTime)
				{
					// With 24 lights, FOUR_LONG_LINES switches after 25 steps of 0.04 s, and
					// SLOW_FLASH from the bonus wheel switches after 2 s.
					if((_currentEffect.numberOfUpdates > 0 && _effectCounter > _currentEffect.numberOfUpdates) ||
					   (_currentEffect.timeDuration > 0.1f && _lightSettingTimer > _currentEffect.timeDuration))
					{
						//If it exceeds the max # of updates, pick a new effect
						LightEffect tempEffect = _currentEffect;
						// Retries until a different name is drawn; the two SLOW_FLASH entries make
						// that effect twice as likely.
						while(tempEffect.name == _currentEffect.name)
						{
							_currentEffectNum = Random.Range(0, _lightEffects.Count);
							tempEffect = _lightEffects[_currentEffectNum];
						}
						_currentEffect = tempEffect;

						_effectCounter = 0;
						_effectCounterTwo = 0;
						SetLights(_currentEffect);
						
						_lightSettingTimer = 0;
						_lightUpdateTimer = 0;
					}
					else
					{
						_effectCounter++;
						SetLights(_currentEffect);
						
						_lightUpdateTimer = 0;
					}
				}
			}
		}
	}

	public void Reset()
	{
		_updating = false;

		_lightSettingTimer = 0;
		_lightUpdateTimer = 0;

		_effectCounter = 0;
		_effectCounterTwo = 0;
		_currentEffectNum = 0;
		_numLights = 0;

		_lightEffects = new List<LightEffect>();
		_specialLightEffects = new List<LightEffect>();
		_lights = new List<CasinoLight>();
	}

	public void StartEffects()
	{
		_updating = true;
        
        _currentEffect = _lightEffects[_currentEffectNum];

		SetLights(_currentEffect);
	}

	public void AddLights(CasinoLight[] lights)
	{
		for(int i = 0; i < lights.Length; i++)
		{
			_lights.Add(lights[i]);
			// _numLights is the count used for indexing and wraparound.
			_numLights++;
		}
	}

	//Wraps around the list of lights
	private CasinoLight GetLight(int index, int distance)
	{
		int newIndex = index + distance;
		// Wraps only one lap: with 24 lights, 23 + 2 gives 1 and -3 gives 21.
		if(newIndex >= _numLights) newIndex = newIndex - _numLights; //taken care of module issue

		if(newIndex < 0) newIndex = newIndex + _numLights;
		return _lights[newIndex];
	}

	public void StartLightEffect(LightEffectName name)
	{
		_effectCounter = 0;
		_effectCounterTwo = 0;
		_lightSettingTimer = 0;
		_lightUpdateTimer = 0;
		
		for (int i = 0; i < _specialLightEffects.Count; i++)
		{
			if (_specialLightEffects[i].name == name)
			{
				_currentEffect = _specialLightEffects[i];
				SetLights(_specialLightEffects[i]);
				break;
			}
		}
		
		// Runs after the special search, so a name found in both lists ends on the regular entry.
		for(int i = 0; i < _lightEffects.Count; i++)
		{
			if(_lightEffects[i].name == name)
			{
				_currentEffect = _lightEffects[i];
				SetLights(_lightEffects[i]);
				break;
			}
		}
	}

	public void InitializeLightEffectsTournamentSlot(bool collapsedSlot)
	{
		if(collapsedSlot)
		{
			// No duration or step limit, so this flash runs until another effect is started.
			_lightEffects.Add(AddLightEffect(LightEffectName.SLOW_FLASH, 0, 0.15f, 0));
		}
		else
		{
			_lightEffects.Add(AddLightEffect(LightEffectName.SLOW_FLASH_ALTERNATE, 0, 0.15f, 0));
		}
	}

	public void InitializeLightEffectsBonusWheel()
	{
		_lightEffects.Add(AddLightEffect(LightEffectName.SLOW_FLASH, 2.0f, 0.15f, 0));
		_lightEffects.Add(AddLightEffect(LightEffectName.SLOW_FLASH, 2.0f, 0.15f, 0));
		_lightEffects.Add(AddLightEffect(LightEffectName.FOUR_LONG_LINES, 0, 0.04f, _numLights));
		_lightEffects.Add(AddLightEffect(LightEffectName.FOUR_LONG_LINES_BACK, 0, 0.04f, _numLights));
		_lightEffects.Add(AddLightEffect(LightEffectName.EIGHT_SMALL_LINES, 0, 0.04f, _numLights));
		_lightEffects.Add(AddLightEffect(LightEffectName.EIGHT_SMALL_LINES_BACK, 0, 0.04f, _numLights));
		
		// FAST_FLASH is only in the special list, so only StartLightEffect reaches it; after 50 s
		// Update moves to a random regular effect.
		_specialLightEffects.Add(AddLightEffect(LightEffectName.FAST_FLASH, 50f, 0.07f, 0));
	}

	private LightEffect AddLightEffect(LightEffectName name, float duration, float updateTime, int numberOfUpdates)
	{
		LightEffect effect = new LightEffect();
		effect.name = name;
		effect.timeDuration = duration;
		effect.numberOfUpdates = numberOfUpdates;
		effect.updateTime = updateTime;

		return effect;
	}

	private void SetLights(LightEffect effect)
	{
		// Turns every light off before drawing the pattern.
		for(int i = 0; i < _numLights; i++)
		{
			_lights[i].Set(false, 1);
		}
		switch(effect.name)
		{
		case LightEffectName.SLOW_FLASH:
		case LightEffectName.FAST_FLASH:
			for(int i = 0; i < _numLights; i++)
			{
				// Even steps light even indices, and odd steps light odd ones.
				if(i % 2 == _effectCounter % 2)
				{
					_lights[i].Set(true, 1);
				}
			}
			break;
		case LightEffectName.SLOW_FLASH_ALTERNATE:

			for(int i = 0; i < _numLights; i++)
			{
				// The second half runs opposite the first: with 8 lights at step 0, lights 0, 2, 5
				// and 7 are lit.
				if(i % 2 == (i < _numLights/2 ? _effectCounter % 2 : (_effectCounter+1) % 2) )
				{
					_lights[i].Set(true, 1);
				}
			}
			break;
		case LightEffectName.FOUR_LONG_LINES:

			// The trail grows by one light per step up to 12.
			if(_effectCounterTwo < 12)
			{
				_effectCounterTwo++;
			}
			
			//Four lights
			for(int i = 0; i < 4; i++)
			{
				// Four heads a quarter ring apart advance one light per step: with 24 lights at
				// step 5, they are 5, 11, 17 and 23.
				_lights[(_effectCounter%_numLights + i*(_numLights/4))%_numLights].Set(true, 1);
				
				for(int j = 0; j < _effectCounterTwo+1; j++)
				{
					// Trail brightness falls linearly from 0.95 toward 0 along the trail.
					GetLight(_effectCounter%_numLights + i*(_numLights/4)%_numLights, -(j)).Set(true, Mathf.Lerp(0.95f, 0.0f, (float)j/((float)_effectCounterTwo + 1)));
				}
			}
			break;
		case LightEffectName.FOUR_LONG_LINES_BACK:
			
			if(_effectCounterTwo < 12)
			{
				_effectCounterTwo++;
			}
			
			//Four lights
			for(int i = 0; i < 4; i++)
			{
				// Heads start from the end of the ring and move backward as the counter rises.
				_lights[(_numLights - _effectCounter%_numLights + i*(_numLights/4))%_numLights].Set(true, 1);
				
				for(int j = 0; j < _effectCounterTwo+1; j++)
				{
					GetLight(_numLights - _effectCounter%_numLights + i*(_numLights/4)%_numLights, (j)).Set(true, Mathf.Lerp(0.95f, 0.0f, (float)j/((float)_effectCounterTwo + 1)));
				}
			}
			break;
		case LightEffectName.EIGHT_SMALL_LINES:
			
			// Eight heads share the ring, so trails cap at 5.
			if(_effectCounterTwo < 5)
			{
				_effectCounterTwo++;
			}
			
			//Eight lights
			for(int i = 0; i < 8; i++)
			{
				_lights[(_effectCounter%_numLights + i*(_numLights/8))%_numLights].Set(true, 1);
				
				for(int j = 0; j < _effectCounterTwo+1; j++)
				{
					GetLight(_effectCounter%_numLights + i*(_numLights/8)%_numLights, -(j)).Set(true, Mathf.Lerp(0.95f, 0.0f, (float)j/((float)_effectCounterTwo + 1)));
				}
			}
			break;
		case LightEffectName.EIGHT_SMALL_LINES_BACK:
			
			if(_effectCounterTwo < 5)
			{
				_effectCounterTwo++;
			}
			
			//Eight lights
			for(int i = 0; i < 8; i++)
			{
				_lights[(_numLights - _effectCounter%_numLights + i*(_numLights/8))%_numLights].Set(true, 1);
				
				for(int j = 0; j < _effectCounterTwo+1; j++)
				{
					GetLight(_numLights - _effectCounter%_numLights+ i*(_numLights/8)%_numLights, (j)).Set(true, Mathf.Lerp(0.95f, 0.0f, (float)j/((float)_effectCounterTwo + 1)));
				}
			}
			break;
		default:
			break;
		}
	}

}
