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
		if (player != null && horseRoot != null)
		{
			GameObject playerObject = player.gameObject;
			// Setup does nothing if the player already has a reins component or if either hand
			// bone is missing, so repeated attaches never stack lines.
			if (playerObject.GetComponent<HorseReinsLine>() == null && RiderGrip.TryGet(player, out var left, out var right))
			{
				// The dedicated reins root bone is preferred, and the bit bone is used when that
				// root is missing. If neither side resolves, no line is created.
				Transform bitL = Utils.FindChild(horseRoot, "Reins_Root_L", Utils.IterativeSearchType.DepthFirst) ?? Utils.FindChild(horseRoot, "DEF-Bit_L", Utils.IterativeSearchType.DepthFirst);
				Transform bitR = Utils.FindChild(horseRoot, "Reins_Root_R", Utils.IterativeSearchType.DepthFirst) ?? Utils.FindChild(horseRoot, "DEF-Bit_R", Utils.IterativeSearchType.DepthFirst);
				if (bitL == null || bitR == null)
				{
					Plugin.Log.LogWarning("[PelleTo] Bit-Anker fuer Zuegel nicht gefunden -- LineRenderer-Zuegel deaktiviert.");
					return;
				}
				HorseReinsLine horseReinsLine = playerObject.AddComponent<HorseReinsLine>();
				horseReinsLine._bitL = bitL;
				horseReinsLine._bitR = bitR;
				horseReinsLine._handL = left;
				horseReinsLine._handR = right;
				horseReinsLine._horse = horseRoot;
				// The line lives on its own child object of the player, so OnDestroy can remove it
				// as a unit.
				GameObject lineObject = new GameObject("PelleTo_ReinsLine");
				lineObject.transform.SetParent(playerObject.transform, false);
				LineRenderer line = lineObject.AddComponent<LineRenderer>();
				line.useWorldSpace = true;
				line.alignment = LineAlignment.View;
				line.textureMode = LineTextureMode.Stretch;
				line.numCornerVertices = 2;
				line.numCapVertices = 2;
				line.widthMultiplier = Width;
				line.shadowCastingMode = ShadowCastingMode.On;
				line.receiveShadows = true;
				line.generateLightingData = true;
				line.positionCount = 31;
				// Tint and smoothness are only set when the shader exposes the property. If no
				// material is found, the renderer keeps its default material.
				Material material = CreateReinsMaterial(horseRoot);
				if (material != null)
				{
					if (material.HasProperty("_Color"))
					{
						material.color = ReinsTint;
					}
					if (material.HasProperty("_Glossiness"))
					{
						material.SetFloat("_Glossiness", Smoothness);
					}
					if (material.HasProperty("_Smoothness"))
					{
						material.SetFloat("_Smoothness", Smoothness);
					}
					line.material = material;
				}
				horseReinsLine._material = material;
				horseReinsLine._line = line;
			}
		}
	}

	/// <summary>
	/// Each frame is skipped unless both bits, both grips and the line still exist, so a
	/// half-destroyed rig draws nothing.
	/// </summary>
	private void LateUpdate()
	{
		if (_bitL != null && _bitR != null && _handL.IsValid && _handR.IsValid && _line != null)
		{
			Vector3 bitL = _bitL.position;
			Vector3 handL = _handL.Position;
			Vector3 handR = _handR.Position;
			Vector3 bitR = _bitR.position;
			// Sideways offsets follow the horse's right axis, so they stay correct as the horse
			// turns. World right is used only if the horse transform is gone.
			Vector3 right = _horse != null ? _horse.right : Vector3.right;
			// The hands are pushed 0.06 apart along that axis, so the rope between them doesn't
			// run through the fingers.
			handL -= right * HandOutward;
			handR += right * HandOutward;
			// Each bit-to-hand rope sags 0.3 down and bows 0.1 outward: the left rope bows to the
			// horse's left and the right rope to its right. The short hand-to-hand span sags only
			// 0.04.
			Vector3 bulgeL = Vector3.down * SagBitHand - right * SideBow;
			Vector3 bulgeR = Vector3.down * SagBitHand + right * SideBow;
			Vector3 bulge = Vector3.down * SagHandHand;
			// The first segment writes its start point and the next two skip theirs. This fills
			// indices 0..30 with no duplicates.
			int idx = WriteSegment(0, bitL, handL, bulgeL, includeStart: true);
			idx = WriteSegment(idx, handL, handR, bulge, includeStart: false);
			WriteSegment(idx, handR, bitR, bulgeR, includeStart: false);
		}
	}

	/// <summary>
	/// Each point is a linear interpolation from a to b, plus the bulge weighted by 1 - (|0.5 - t|
	/// * 2)^2. That weight is 0 at both ends and 1 in the middle. For example, t = 0.2 gives 1 -
	/// 0.6^2 = 0.64. The method returns the next free index.
	/// </summary>
	private int WriteSegment(int idx, Vector3 a, Vector3 b, Vector3 bulge, bool includeStart)
	{
		for (int i = includeStart ? 0 : 1; i <= PointsPerSegment; i++)
		{
			float t = (float)i / PointsPerSegment;
			float weight = 1f - Mathf.Pow(Mathf.Abs(0.5f - t) * 2f, 2f);
			_line.SetPosition(idx++, Vector3.Lerp(a, b, t) + bulge * weight);
		}
		return idx;
	}

	/// <summary>
	/// The material is a per-instance copy made in CreateReinsMaterial, so it is destroyed here
	/// along with the line object.
	/// </summary>
	private void OnDestroy()
	{
		if (_material != null)
		{
			Object.Destroy(_material);
		}
		if (_line != null)
		{
			Object.Destroy(_line.gameObject);
		}
	}

	/// <summary>
	/// The shared rope material is copied so the tint and gloss changes don't touch other users of
	/// it. Without that material, a copy of a belt-like material from the horse is used, and null
	/// is returned if none exists.
	/// </summary>
	private static Material CreateReinsMaterial(Transform horseRoot)
	{
		if (HorseCoatVariants.ReinsRopeMaterial != null)
		{
			return new Material(HorseCoatVariants.ReinsRopeMaterial);
		}
		Plugin.Log.LogWarning("[PelleTo] ReinsRope-Material fehlt -- falle auf Belt-Material zurueck.");
		Material belt = FindBeltMaterial(horseRoot);
		if (belt == null)
		{
			return null;
		}
		return new Material(belt);
	}

	/// <summary>
	/// Searches renderers, including inactive ones, with case-insensitive name matching. The first
	/// name containing "Belt" wins at once. Otherwise the first renderer seen whose name contains
	/// "Bridle" or "Saddle" is used, or null if there is none.
	/// </summary>
	private static Material FindBeltMaterial(Transform root)
	{
		Renderer fallback = null;
		foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>(true))
		{
			if (renderer.name.IndexOf("Belt", System.StringComparison.OrdinalIgnoreCase) >= 0)
			{
				return renderer.sharedMaterial;
			}
			if (fallback == null && (renderer.name.IndexOf("Bridle", System.StringComparison.OrdinalIgnoreCase) >= 0 || renderer.name.IndexOf("Saddle", System.StringComparison.OrdinalIgnoreCase) >= 0))
			{
				fallback = renderer;
			}
		}
		if (fallback == null)
		{
			return null;
		}
		return fallback.sharedMaterial;
	}
}
