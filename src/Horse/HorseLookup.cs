/*
 * Identifies horse characters by comparing their networked prefab hash with a fixed hash. It also
 * caches each horse's Sadle component, so repeated per-frame lookups skip a search through the
 * children.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PelleTo.Horse;

internal static class HorseLookup
{
	private static readonly int s_horsePrefabHash = "PelleTo".GetStableHashCode();

	private static readonly Dictionary<Character, Sadle> s_sadles = new Dictionary<Character, Sadle>();

	internal static bool IsHorse(Character c)
	{
		// A character without a network view, or whose view has no ZDO yet, is treated as not a
		// horse.
		ZDO zdo = c != null && c.m_nview != null ? c.m_nview.GetZDO() : null;
		return zdo != null && zdo.GetPrefab() == s_horsePrefabHash;
	}

	internal static Sadle SadleOf(Character horse)
	{
		if (!s_sadles.TryGetValue(horse, out Sadle sadle))
		{
			// The cache is cleared all at once when it passes 64 entries, and later lookups fill
			// it again. A null result from the child search is cached like any other result.
			if (s_sadles.Count > 64)
			{
				s_sadles.Clear();
			}
			s_sadles[horse] = sadle = horse.GetComponentInChildren<Sadle>(true);
		}
		return sadle;
	}
}
