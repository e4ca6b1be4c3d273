using HarmonyLib;
using PelleTo;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PelleTo.Horse;

/// <summary>
/// The horse's coat + hair combinations: a fixed table of body × hair material pairs. Each horse's
/// pick is one int on its ZDO ("pelleto_coatprofile"), rolled by the owner the first time the
/// horse is applied and then applied to the renderers on every client (<see cref="Apply"/>).
/// </summary>
internal static class HorseCoatVariants
{
    /// <summary>
    /// Only this renderer gets its material slot 0 replaced by the body material.
    /// </summary>
    const string BodyRendererName = "Viking_Horse_LOD0"; // slot 0 = Viking_Body_*
    const string HairMatPrefix    = "Viking_Hair_";

    // Base profile first.
    static readonly (string body, string hair)[] Profiles =
    {
        ("Viking_Body_Base",      "Viking_Hair_White"),
        ("Viking_Body_Base",      "Viking_Hair_Blond"),
        ("Viking_Body_Brown",     "Viking_Hair_Black"),
        ("Viking_Body_Brown",     "Viking_Hair_Brown"),
        ("Viking_Body_Brown",     "Viking_Hair_Blond"),
        ("Viking_Body_DarkHead",  "Viking_Hair_Black"),
        ("Viking_Body_DarkHead",  "Viking_Hair_White"),
        ("Viking_Body_DirtyGray", "Viking_Hair_White"),
        ("Viking_Body_DirtyGray", "Viking_Hair_Black"),
        ("Viking_Body_DirtyGray", "Viking_Hair_Blond"),
        ("Viking_Body_Gray",      "Viking_Hair_White"),
        ("Viking_Body_Gray",      "Viking_Hair_Black"),
        ("Viking_Body_Gray",      "Viking_Hair_Blond"),
        ("Viking_Body_Palmolino", "Viking_Hair_White"),
        ("Viking_Body_Palmolino", "Viking_Hair_Blond"),
        ("Viking_Body_Palmolino", "Viking_Hair_Black"),
        ("Viking_Body_Palmolino", "Viking_Hair_Brown"),
        ("Viking_Body_Palmolino", "Viking_Hair_Red"),
        ("Viking_Body_Red",       "Viking_Hair_Brown"),
        ("Viking_Body_Red",       "Viking_Hair_Red"),
        ("Viking_Body_Red",       "Viking_Hair_Black"),
        ("Viking_Body_Red",       "Viking_Hair_Blond"),
        ("Viking_Body_Red",       "Viking_Hair_White"),
        ("Viking_Body_Spotted",   "Viking_Hair_White"),
        ("Viking_Body_Spotted",   "Viking_Hair_Blond"),
    };

    // key = material asset name ("Viking_Body_*" / "Viking_Hair_*").
    static Dictionary<string, Material> s_bodyMats;
    static Dictionary<string, Material> s_hairMats;

    const string ReinsRopeMaterialName = "ReinsRope";

    /// <summary>Reins rope material ("ReinsRope"), loaded from the bundle like the coat materials.</summary>
    public static Material ReinsRopeMaterial { get; private set; }

    /// <summary>Called by <see cref="HorseCreature"/> before the asset bundle is unloaded.</summary>
    public static void LoadMaterials(AssetBundle bundle)
    {
        // Several profiles share one body or hair, so each material is loaded once; missing ones
        // are logged and left out of the dictionary.
        s_bodyMats = LoadUnique(bundle, Profiles.Select(p => p.body), "Coat");
        s_hairMats = LoadUnique(bundle, Profiles.Select(p => p.hair), "Hair");
        ReinsRopeMaterial = bundle.LoadAsset<Material>(ReinsRopeMaterialName);
        if (ReinsRopeMaterial == null)
            Plugin.Log.LogError($"[PelleTo] Reins-Material '{ReinsRopeMaterialName}' nicht im Bundle gefunden.");
    }

    static Dictionary<string, Material> LoadUnique(AssetBundle bundle, IEnumerable<string> names, string kind)
    {
        var dict = new Dictionary<string, Material>();
        foreach (var name in names.Distinct())
        {
            var mat = bundle.LoadAsset<Material>(name);
            if (mat == null) Plugin.Log.LogError($"[PelleTo] {kind}-Material '{name}' nicht im Bundle gefunden.");
            else dict[name] = mat;
        }
        return dict;
    }

    // ---- ZDO coat index ----
    static readonly int s_coatProfileHash = "pelleto_coatprofile".GetStableHashCode();

    public static int? GetIndex(ZDO zdo)
    {
        // -1 marks "no profile yet"; a null ZDO also yields null, so a stored 0 is still a valid
        // profile.
        var i = zdo?.GetInt(s_coatProfileHash, -1);
        return i >= 0 ? i : null;
    }

    public static void SetIndex(ZDO zdo, int index) => zdo?.Set(s_coatProfileHash, index);

    // ---- applying (every client) ----

    /// <summary>
    /// Applies the horse's coat profile to its "Visual" renderers. When the ZDO has no profile yet,
    /// the owner rolls one and writes it to the ZDO; other peers wait for it.
    /// </summary>
    public static void Apply(Character character)
    {
        var nview = character.GetComponent<ZNetView>();
        if (nview == null || !nview.IsValid()) return;

        var index = GetIndex(nview.GetZDO());
        // Non-owners return without changing renderers and pick the profile up on a later Apply
        // once the owner's value has synced.
        if (index == null)
        {
            // Only the owner rolls and writes.
            if (!nview.IsOwner()) return;
            // The int overload excludes the upper bound, so with the 25 profiles this rolls 0 to
            // 24.
            index = UnityEngine.Random.Range(0, Profiles.Length);
            SetIndex(nview.GetZDO(), index.Value);
        }

        ApplyToRenderers(character.transform.Find("Visual"), index.Value);
    }

    /// <summary>
    /// Ragdoll counterpart of <see cref="Apply"/>: applies the given profile to the ragdoll's renderers.
    /// </summary>
    public static void ApplyToRagdoll(Ragdoll ragdoll, int index)
    {
        ApplyToRenderers(ragdoll.transform, index);
    }

    static void ApplyToRenderers(Transform root, int index)
    {
        if (root == null || s_bodyMats == null || s_hairMats == null) return;
        // Indices outside the table, for example from a ZDO written with a longer table, leave the
        // default materials as they are.
        if (index < 0 || index >= Profiles.Length) return;

        var (body, hair) = Profiles[index];
        // A profile whose material failed to load is skipped as a whole, so body and hair never
        // come from different profiles.
        if (!s_bodyMats.TryGetValue(body, out var bodyMat) || !s_hairMats.TryGetValue(hair, out var hairMat)) return;

        foreach (var smr in root.GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            if (smr.name == BodyRendererName)
            {
                // Slot 0 is the body skin.
                var mats = smr.sharedMaterials;
                mats[0] = bodyMat;
                smr.sharedMaterials = mats;
            }
            else
            {
                // On other renderers only the Viking_Hair_* slots take the chosen hair.
                var mats = smr.sharedMaterials;
                var replaced = false;
                for (var i = 0; i < mats.Length; i++)
                {
                    // Matching is by name prefix, so any slot already holding a Viking_Hair_*
                    // material, swapped or not, is replaced again.
                    if (mats[i] != null && mats[i].name.StartsWith(HairMatPrefix))
                    {
                        mats[i] = hairMat;
                        replaced = true;
                    }
                }
                if (replaced) smr.sharedMaterials = mats;
            }
        }
    }
}
