/*
 * Draws reins as a single LineRenderer of 31 points, from the left bit to the left hand, across to
 * the right hand, then to the right bit. Setup is called when the rider attaches. It finds the bit
 * anchors and the hand grips, adds this component to the player and builds a child line object
 * with a copied material. LateUpdate then rewrites every point each frame from the current bone
 * positions. Destroying the component frees both the line object and the material copy.
 */
using PelleTo.Shared;
using UnityEngine;
using UnityEngine.Rendering;

namespace PelleTo.Horse;

/// <summary>
/// The high execution order makes this LateUpdate run after scripts with a lower order, so it reads
/// bone poses they set that frame.
/// </summary>
[DefaultExecutionOrder(10000)]
internal class HorseReinsLine : MonoBehaviour
{
	private Transform _bitL;

	private Transform _bitR;

	private RiderGrip _handL;

	private RiderGrip _handR;

	private Transform _horse;

	private LineRenderer _line;

	private Material _material;

	/// <summary>
	/// A segment has 11 points (t = 0..10). The three segments share their endpoints, so the total
	/// is 11 + 10 + 10 = 31, which matches positionCount.
	/// </summary>
	private const int PointsPerSegment = 10;

	private const float SagBitHand = 0.3f;

	private const float SagHandHand = 0.04f;

	private const float Width = 0.02f;

	private const float HandOutward = 0.06f;

	private const float SideBow = 0.1f;

	private const float Smoothness = 0.26f;

	private static readonly Color ReinsTint = new Color(0.502f, 0.1804f, 0f);

	public Transform HorseRoot => _horse;

	public static void Setup(Player player, Transform horseRoot)
	{
		if (!((Object)(object)player == (Object)null) && !((Object)(object)horseRoot == (Object)null))
		{
			GameObject gameObject = ((Component)player).gameObject;
			// Setup does nothing if the player already has a reins component or if either hand
			// bone is missing, so repeated attaches never stack lines.
			if (!((Object)(object)gameObject.GetComponent<HorseReinsLine>() != (Object)null) && RiderGrip.TryGet(player, out var left, out var right))
			{
				// The dedicated reins root bone is preferred, and the bit bone is used when that
				// root is missing. If neither side resolves, no line is created.
				Transform val = Utils.FindChild(horseRoot, "Reins_Root_L", Utils.IterativeSearchType.DepthFirst) ?? Utils.FindChild(horseRoot, "DEF-Bit_L", Utils.IterativeSearchType.DepthFirst);
				Transform val2 = Utils.FindChild(horseRoot, "Reins_Root_R", Utils.IterativeSearchType.DepthFirst) ?? Utils.FindChild(horseRoot, "DEF-Bit_R", Utils.IterativeSearchType.DepthFirst);
				if ((Object)(object)val == (Object)null || (Object)(object)val2 == (Object)null)
				{
					Plugin.Log.LogWarning((object)"[PelleTo] Bit-Anker fuer Zuegel nicht gefunden -- LineRenderer-Zuegel deaktiviert.");
					return;
				}
				HorseReinsLine horseReinsLine = gameObject.AddComponent<HorseReinsLine>();
				horseReinsLine._bitL = val;
				horseReinsLine._bitR = val2;
				horseReinsLine._handL = left;
				horseReinsLine._handR = right;
				horseReinsLine._horse = horseRoot;
				// The line lives on its own child object of the player, so OnDestroy can remove it
				// as a unit.
				GameObject val3 = new GameObject("PelleTo_ReinsLine");
				val3.transform.SetParent(gameObject.transform, false);
				LineRenderer val4 = val3.AddComponent<LineRenderer>();
				val4.useWorldSpace = true;
				val4.alignment = LineAlignment.View;
				val4.textureMode = LineTextureMode.Stretch;
				val4.numCornerVertices = 2;
				val4.numCapVertices = 2;
				val4.widthMultiplier = 0.02f;
				((Renderer)val4).shadowCastingMode = ShadowCastingMode.On;
				((Renderer)val4).receiveShadows = true;
				val4.generateLightingData = true;
				val4.positionCount = 31;
				// Tint and smoothness are only set when the shader exposes the property. If no
				// material is found, the renderer keeps its default material.
				Material val5 = CreateReinsMaterial(horseRoot);
				if ((Object)(object)val5 != (Object)null)
				{
					if (val5.HasProperty("_Color"))
					{
						val5.color = ReinsTint;
					}
					if (val5.HasProperty("_Glossiness"))
					{
						val5.SetFloat("_Glossiness", 0.26f);
					}
					if (val5.HasProperty("_Smoothness"))
					{
						val5.SetFloat("_Smoothness", 0.26f);
					}
					((Renderer)val4).material = val5;
				}
				horseReinsLine._material = val5;
				horseReinsLine._line = val4;
			}
		}
	}

	/// <summary>
	/// Each frame is skipped unless both bits, both grips and the line still exist, so a
	/// half-destroyed rig draws nothing.
	/// </summary>
	private void LateUpdate()
	{
		if (!((Object)(object)_bitL == (Object)null) && !((Object)(object)_bitR == (Object)null) && _handL.IsValid && _handR.IsValid && !((Object)(object)_line == (Object)null))
		{
			Vector3 position = _bitL.position;
			Vector3 position2 = _handL.Position;
			Vector3 position3 = _handR.Position;
			Vector3 position4 = _bitR.position;
			// Sideways offsets follow the horse's right axis, so they stay correct as the horse
			// turns. World right is used only if the horse transform is gone.
			Vector3 val = (((Object)(object)_horse != (Object)null) ? _horse.right : Vector3.right);
			float num = 0.06f;
			// The hands are pushed 0.06 apart along that axis, so the rope between them doesn't
			// run through the fingers.
			position2 -= val * num;
			position3 += val * num;
			float num2 = 0.3f;
			float num3 = 0.1f;
			// Each bit-to-hand rope sags 0.3 down and bows 0.1 outward: the left rope bows to the
			// horse's left and the right rope to its right. The short hand-to-hand span sags only
			// 0.04.
			Vector3 val2 = Vector3.down * num2 - val * num3;
			Vector3 val3 = Vector3.down * num2 + val * num3;
			Vector3 bulge = Vector3.down * 0.04f;
			int num4 = 0;
			// The first segment writes its start point and the next two skip theirs. This fills
			// indices 0..30 with no duplicates.
			num4 = WriteSegment(num4, position, position2, val2, includeStart: true);
			num4 = WriteSegment(num4, position2, position3, bulge, includeStart: false);
			WriteSegment(num4, position3, position4, val3, includeStart: false);
		}
	}

	/// <summary>
	/// Each point is a linear interpolation from a to b, plus the bulge weighted by 1 - (|0.5 - t|
	/// * 2)^2. That weight is 0 at both ends and 1 in the middle. For example, t = 0.2 gives 1 -
	/// 0.6^2 = 0.64. The method returns the next free index.
	/// </summary>
	private int WriteSegment(int idx, Vector3 a, Vector3 b, Vector3 bulge, bool includeStart)
	{
		int num = (includeStart ? 0 : 1);
		for (int i = num; i <= 10; i++)
		{
			float num2 = (float)i / 10f;
			Vector3 val = Vector3.Lerp(a, b, num2);
			float num3 = 1f - Mathf.Pow(Mathf.Abs(0.5f - num2) * 2f, 2f);
			val += bulge * num3;
			_line.SetPosition(idx++, val);
		}
		return idx;
	}

	/// <summary>
	/// The material is a per-instance copy made in CreateReinsMaterial, so it is destroyed here
	/// along with the line object.
	/// </summary>
	private void OnDestroy()
	{
		if ((Object)(object)_material != (Object)null)
		{
			Object.Destroy((Object)(object)_material);
		}
		if ((Object)(object)_line != (Object)null)
		{
			Object.Destroy((Object)(object)((Component)_line).gameObject);
		}
	}

	/// <summary>
	/// The shared rope material is copied so the tint and gloss changes don't touch other users of
	/// it. Without that material, a copy of a belt-like material from the horse is used, and null
	/// is returned if none exists.
	/// </summary>
	private static Material CreateReinsMaterial(Transform horseRoot)
	{
		if ((Object)(object)HorseCoatVariants.ReinsRopeMaterial != (Object)null)
		{
			return new Material(HorseCoatVariants.ReinsRopeMaterial);
		}
		Plugin.Log.LogWarning((object)"[PelleTo] ReinsRope-Material fehlt -- falle auf Belt-Material zurueck.");
		Material val = FindBeltMaterial(horseRoot);
		if (!((Object)(object)val != (Object)null))
		{
			return null;
		}
		return new Material(val);
	}

	/// <summary>
	/// Searches renderers, including inactive ones, with case-insensitive name matching. The first
	/// name containing "Belt" wins at once. Otherwise the first renderer seen whose name contains
	/// "Bridle" or "Saddle" is used, or null if there is none.
	/// </summary>
	private static Material FindBeltMaterial(Transform root)
	{
		Renderer val = null;
		Renderer[] componentsInChildren = ((Component)root).GetComponentsInChildren<Renderer>(true);
		foreach (Renderer val2 in componentsInChildren)
		{
			if (((Object)val2).name.IndexOf("Belt", System.StringComparison.OrdinalIgnoreCase) >= 0)
			{
				return val2.sharedMaterial;
			}
			if ((Object)(object)val == (Object)null && (((Object)val2).name.IndexOf("Bridle", System.StringComparison.OrdinalIgnoreCase) >= 0 || ((Object)val2).name.IndexOf("Saddle", System.StringComparison.OrdinalIgnoreCase) >= 0))
			{
				val = val2;
			}
		}
		if (!((Object)(object)val != (Object)null))
		{
			return null;
		}
		return val.sharedMaterial;
	}
}
