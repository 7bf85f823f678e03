/*
 * Static helpers for copying style between text and sprite components, converting colours to and
 * from hex, setting text on whichever text component is present, shrinking text to a width,
 * parenting new instances, and resetting Spine animations and particle systems. Most helpers
 * return without doing anything when given null inputs.
 */
using System;
using Spine;
using Spine.Unity;
using TMPro;
using UnityEngine;

public static class Utils
{
	public static void CopyStyleCCText(CCText source, CCText target, bool copyExtraStyle = false)
	{
		if (target == null || source == null)
		{
			return;
		}
		target.DontUpdate = true;
		// The material and font are copied only when the source has a font; colour and Modifier
		// are always copied.
		if (source.Font != null)
		{
			target.gameObject.GetComponent<Renderer>().sharedMaterial = source.gameObject.GetComponent<Renderer>().sharedMaterial;
			target.Font = source.Font;
		}
		target.Color = source.Color;
		target.Modifier = source.Modifier;
		if (copyExtraStyle)
		{
			target.KerningMod = source.KerningMod;
			target.Alignment = source.Alignment;
			target.HorizontalAnchor = source.HorizontalAnchor;
			target.VerticalAnchor = source.VerticalAnchor;
			target.Bounding = source.Bounding;
			target.Width = source.Width;
			target.ChunkSize = source.ChunkSize;
			target.LineHeight = source.LineHeight;
			target.TabSize = source.TabSize;
			target.Offset = source.Offset;
		}
		target.DontUpdate = false;
	}

	public static void CopyStyleTk2dText(tk2dTextMesh source, tk2dTextMesh target, bool copyExtraStyle = false)
	{
		if (target == null || source == null)
		{
			return;
		}
		target.useGradient = source.useGradient;
		target.color = source.color;
		target.color2 = source.color2;
		target.Commit();
	}

	public static void CopyStyleSprite(tk2dBaseSprite source, tk2dBaseSprite target, bool updateButton = false)
	{
		if (target == null || source == null)
		{
			return;
		}
		if (source.Collection == null)
		{
			FC.Debug.LogError("Collection of the source image is null");
			return;
		}
		target.SetSprite(source.Collection, source.spriteId);
		target.color = source.color;
		target.scale = source.scale;
		Renderer component = target.gameObject.GetComponent<Renderer>();
		if (component != null)
		{
			Material sharedMaterial = target.gameObject.GetComponent<Renderer>().sharedMaterial;
			if (sharedMaterial != null)
			{
				// Premultiplied-alpha collections get _premulShader and the others get
				// _blendShader; this edits the shared material, so every renderer using it changes
				// too.
				sharedMaterial.shader = ((!target.Collection.inst.premultipliedAlpha) ? Brain._blendShader : Brain._premulShader);
			}
		}
		if (updateButton)
		{
			// With updateButton set, the target must carry a tk2dButton component.
			target.gameObject.GetComponent<tk2dButton>().UpdateSpriteIds(target.spriteId, target.GetCurrentSpriteDef().name);
		}
	}

	/// <summary>
	/// Alpha is dropped; for example, Color32(255,128,0,x) gives "FF8000".
	/// </summary>
	public static string RgbToHex(Color32 color)
	{
		string text = string.Empty;
		text += string.Format("{0:X2}", color.r);
		text += string.Format("{0:X2}", color.g);
		return text + string.Format("{0:X2}", color.b);
	}

	/// <summary>
	/// Expects at least six hex digits with no leading '#'; "FF8000" gives (255,128,0,255), and
	/// alpha is always 255.
	/// </summary>
	public static Color32 HexToRgb(string hexColor)
	{
		int red = Convert.ToInt32(hexColor.Substring(0, 2).ToUpper(), 16);
		int green = Convert.ToInt32(hexColor.Substring(2, 2).ToUpper(), 16);
		int blue = Convert.ToInt32(hexColor.Substring(4, 2).ToUpper(), 16);
		return new Color32((byte)red, (byte)green, (byte)blue, byte.MaxValue);
	}

	/// <summary>
	/// CCText takes precedence over tk2dTextMesh; if both are null, nothing is set.
	/// </summary>
	public static void SetText(CCText cctext, tk2dTextMesh tktext, string text)
	{
		if (cctext != null)
		{
			cctext.Text = text;
		}
		else if (tktext != null)
		{
			tktext.text = text;
			tktext.Commit();
		}
	}

	/// <summary>
	/// TextMeshPro is tried first, then the CCText/tk2d fallback.
	/// </summary>
	public static void SetText(CCText cctext, tk2dTextMesh tktext, TextMeshPro textmpro, string text)
	{
		if (textmpro != null)
		{
			textmpro.text = text;
		}
		else
		{
			Utils.SetText(cctext, tktext, text);
		}
	}

	public static void FitInWidth(this CCText text, float fitLineWidth, Vector3 maxSize)
	{
		if (text.UsedSpriteCount <= 0)
		{
			return;
		}
		if (text.vertices == null || text.mesh == null)
		{
			return;
		}
		// Each sprite has four vertices, so this spans from the first vertex of the first
		// character to vertex 1 of the last character.
		float num = Mathf.Abs(text.vertices[0].x - text.vertices[(text.UsedSpriteCount - 1) * 4 + 1].x);
		// The factor is capped at 1, so the text only shrinks: a width of 200 with fitLineWidth
		// 150 gives 0.75 times maxSize, with z forced to 1.
		float num2 = Mathf.Min(1f, fitLineWidth / num);
		Vector3 localScale = maxSize * num2;
		localScale.z = 1f;
		text.transform.localScale = localScale;
	}

	public static Transform InstantiateAsChild(Transform prefab, Transform parent)
	{
		if (prefab == null)
		{
			return null;
		}
		Transform transform = UnityEngine.Object.Instantiate<Transform>(prefab);
		// Passing false keeps the local values, which are then reset to zero position and unit
		// scale; rotation is left as it is in the prefab.
		transform.SetParent(parent, false);
		transform.localPosition = Vector3.zero;
		transform.localScale = Vector3.one;
		return transform;
	}

	public static void RewindSkeletonAnimations(GameObject go)
	{
		if (go == null)
		{
			return;
		}
		// Inactive children are included; only track 0 is rewound to time 0, and timeScale is
		// reset to 1.
		SkeletonAnimation[] componentsInChildren = go.GetComponentsInChildren<SkeletonAnimation>(true);
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			SkeletonAnimation skeletonAnimation = componentsInChildren[i];
			if (!(skeletonAnimation == null) && skeletonAnimation.state != null)
			{
				skeletonAnimation.timeScale = 1f;
				TrackEntry trackEntry = skeletonAnimation.state.GetCurrent(0);
				if (trackEntry != null)
				{
					trackEntry.Time = 0f;
				}
			}
		}
	}

	public static void RewindParticleSystems(GameObject go)
	{
		if (go == null)
		{
			return;
		}
		ParticleSystem[] componentsInChildren = go.GetComponentsInChildren<ParticleSystem>(true);
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			ParticleSystem particleSystem = componentsInChildren[i];
			// Stop followed by Clear removes particles that are already alive, so nothing lingers.
			particleSystem.Stop();
			particleSystem.Clear();
		}
	}

	/// <summary>
	/// Returns whether obj was non-null, and therefore whether the active state was applied.
	/// </summary>
	public static bool SafeSetStatus(MonoBehaviour obj, bool status)
	{
		if (obj != null)
		{
			obj.gameObject.SetActive(status);
			return true;
		}
		return false;
	}
}
