/*
 * Stores a horse's saddle look as an integer index in its ZDO. Applying that index shows or hides
 * the fur carpet and pad meshes under the character's Visual child, following a fixed table of
 * four combinations. Get, Next and Set work on the ZDO, and ApplyVariant only changes which
 * objects are active.
 */
using UnityEngine;

namespace PelleTo.Horse;

internal static class HorseSaddleVariant
{
	private const string FurCarpetRendererName = "Fur_Carpet_LOD0";

	private const string PadRendererName = "Pad_LOD0";

	private static readonly int s_variantHash = "pelleto_saddlevariant".GetStableHashCode();

	/// <summary>
	/// Index 0 shows both parts, 1 shows only the fur, 2 shows only the pad and 3 shows neither.
	/// </summary>
	private static readonly (bool fur, bool pad)[] Variants =
	{
		(fur: true, pad: true),
		(fur: true, pad: false),
		(fur: false, pad: true),
		(fur: false, pad: false)
	};

	/// <summary>
	/// A null ZDO or a missing key both read as variant 0, both parts shown.
	/// </summary>
	public static int GetVariant(ZDO zdo)
	{
		if (zdo == null)
		{
			return 0;
		}
		return zdo.GetInt(s_variantHash, 0);
	}

	/// <summary>
	/// Wraps around the table, for example 3 -&gt; (3 + 1) % 4 = 0.
	/// </summary>
	public static int NextVariant(ZDO zdo)
	{
		return (GetVariant(zdo) + 1) % Variants.Length;
	}

	public static void SetVariant(ZDO zdo, int variant)
	{
		zdo?.Set(s_variantHash, variant, false);
	}

	public static void Apply(Character character)
	{
		ZDO zdo = character.GetComponent<ZNetView>()?.GetZDO();
		ApplyVariant(character.transform, GetVariant(zdo));
	}

	public static void ApplyVariant(Transform characterRoot, int variant)
	{
		Transform visual = characterRoot.Find("Visual");
		if (visual != null)
		{
			// Normalizes any integer into 0..3, negatives included. For example, -1 gives (-1 % 4
			// + 4) % 4 = 3.
			var (fur, pad) = Variants[(variant % Variants.Length + Variants.Length) % Variants.Length];
			SetActiveByName(visual, FurCarpetRendererName, fur);
			SetActiveByName(visual, PadRendererName, pad);
		}
	}

	/// <summary>
	/// Searches inactive children too, so a hidden part can be shown again. Only the first
	/// transform with a matching name is toggled.
	/// </summary>
	private static void SetActiveByName(Transform root, string name, bool active)
	{
		foreach (Transform child in root.GetComponentsInChildren<Transform>(true))
		{
			if (child.name == name)
			{
				child.gameObject.SetActive(active);
				break;
			}
		}
	}
}
