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
		ZDO val = (((Object)(object)c != (Object)null && (Object)(object)c.m_nview != (Object)null) ? c.m_nview.GetZDO() : null);
		return val != null && val.GetPrefab() == s_horsePrefabHash;
	}

	internal static Sadle SadleOf(Character horse)
	{
		Sadle value;
		if (!s_sadles.TryGetValue(horse, out value))
		{
			// The cache is cleared all at once when it passes 64 entries, and later lookups fill
			// it again. A null result from the child search is cached like any other result.
			if (s_sadles.Count > 64)
			{
				s_sadles.Clear();
			}
			s_sadles[horse] = (value = ((Component)horse).GetComponentInChildren<Sadle>(true));
		}
		return value;
	}
}
