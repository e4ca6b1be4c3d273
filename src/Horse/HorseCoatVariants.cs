/*
 * Gives each horse one of a fixed table of body/hair material pairs and paints its renderers with
 * it. LoadMaterials must run first: it fills two name-to-material dictionaries from the asset
 * bundle, and until then ApplyToRenderers does nothing. Apply reads the pair's index from the
 * creature's ZDO; only the owner rolls and stores an index when none is there, so every client
 * reading that ZDO paints the same coat. ApplyToRagdoll takes its index from the caller, and
 * AllMaterials hands the loaded coat and hair materials to HorseCreature's shader swap.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PelleTo.Horse
{
    internal static class HorseCoatVariants
    {
        /// <summary>
        /// Only a skinned mesh with exactly this name gets its first material slot replaced by the
        /// body material; every other skinned mesh is searched for hair slots instead.
        /// </summary>
        private const string BodyRendererName = "Viking_Horse_LOD0";
        /// <summary>
        /// A slot counts as hair when its current material name starts with this prefix; every hair
        /// name in Profiles starts with it too, so repainting a horse with another profile still
        /// finds the slots.
        /// </summary>
        private const string HairMatPrefix = "Viking_Hair_";

        // Body-Material (Körperfarbe), Hair-Material (Mähne/Schweif). Der Index in dieser
        // Liste wird je Tier am ZDO gespeichert.
        private static readonly (string Body, string Hair)[] Profiles =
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

        /// <summary>
        /// Keyed by material name and filled by LoadMaterials; null until then, which
        /// ApplyToRenderers and AllMaterials treat as nothing loaded.
        /// </summary>
        private static Dictionary<string, Material> s_bodyMats;
        private static Dictionary<string, Material> s_hairMats;

        // Die in den Profilen gelisteten Coat- und Hair-Materialien mit Namen aus dem
        // Bundle laden, dazu das Reins-Material.
        public static void LoadMaterials(AssetBundle bundle)
        {
            // Distinct in LoadUnique means a body shared by several profiles, such as
            // Viking_Body_Red in five of them, is loaded only once.
            s_bodyMats = LoadUnique(bundle, Profiles.Select(p => p.Body), "Coat");
            s_hairMats = LoadUnique(bundle, Profiles.Select(p => p.Hair), "Hair");

            // The reins material is loaded here with the coats but is not part of AllMaterials.
            ReinsRopeMaterial = bundle.LoadAsset<Material>(ReinsRopeMaterialName);
            if (ReinsRopeMaterial == null)
                Plugin.Log.LogError("[PelleTo] Reins-Material '" + ReinsRopeMaterialName + "' nicht im Bundle gefunden.");
        }

        /// <summary>
        /// A material missing from the bundle is logged and left out rather than stored as null, so
        /// later TryGetValue lookups fail and every profile using it is skipped.
        /// </summary>
        private static Dictionary<string, Material> LoadUnique(
            AssetBundle bundle, IEnumerable<string> names, string kind)
        {
            var dict = new Dictionary<string, Material>();
            foreach (string name in names.Distinct())
            {
                var mat = bundle.LoadAsset<Material>(name);
                if (mat == null)
                    Plugin.Log.LogError("[PelleTo] " + kind + "-Material '" + name + "' nicht im Bundle gefunden.");
                else
                    dict[name] = mat;
            }
            return dict;
        }

        /// <summary>
        /// Yields an empty sequence instead of throwing when LoadMaterials has not run; the casts
        /// give both sides of ?? the common type IEnumerable&lt;Material&gt;.
        /// </summary>
        internal static IEnumerable<Material> AllMaterials =>
            ((IEnumerable<Material>)s_bodyMats?.Values ?? Enumerable.Empty<Material>())
                .Concat((IEnumerable<Material>)s_hairMats?.Values ?? Enumerable.Empty<Material>());

        private const string ReinsRopeMaterialName = "ReinsRope";

        public static Material ReinsRopeMaterial { get; private set; }

        /// <summary>
        /// A stable hash of the key string, so every client reads and writes the same ZDO field.
        /// </summary>
        private static readonly int s_coatProfileHash =
            "pelleto_coatprofile".GetStableHashCode();

        // Liest das gewuerfelte Profil vom ZDO, wuerfelt es beim ersten Mal -- aber nur
        // der Owner.
        public static void Apply(Character character)
        {
            var netView = character.GetComponent<ZNetView>();
            if (netView == null || !netView.IsValid())
                return;

            var zdo = netView.GetZDO();
            var index = GetIndex(zdo);
            if (index == null)
            {
                // Non-owners return without painting; only the owner writes the index, so one roll
                // is shared instead of each client rolling its own.
                if (!netView.IsOwner())
                    return;
                // The int overload of Random.Range excludes its upper bound, so with 25 profiles
                // this gives 0 to 24.
                index = Random.Range(0, Profiles.Length);
                SetIndex(zdo, index.Value);
            }

            // Only the child named "Visual" is searched; if it is missing, Find returns null and
            // ApplyToRenderers returns at once.
            var visual = character.transform.Find("Visual");
            ApplyToRenderers(visual, index.Value);
        }

        // Wendet ein Profil auf die Renderer eines Ragdolls an.
        public static void ApplyToRagdoll(Ragdoll ragdoll, int index)
        {
            // The ragdoll's own root is searched, not a "Visual" child as in Apply.
            ApplyToRenderers(ragdoll.transform, index);
        }

        // ------------------------------------------------------------------
        // Profil-ID je Tier am ZDO.
        // ------------------------------------------------------------------

        // Null: das ZDO hat noch kein Profil.
        public static int? GetIndex(ZDO zdo)
        {
            if (zdo == null)
                return null;
            // An absent field reads as -1, which becomes null below, so any stored negative value
            // also counts as no profile yet.
            int index = zdo.GetInt(s_coatProfileHash, -1);
            return index >= 0 ? index : (int?)null;
        }

        public static void SetIndex(ZDO zdo, int index)
        {
            zdo?.Set(s_coatProfileHash, index);
        }

        private static void ApplyToRenderers(Transform root, int index)
        {
            if (root == null || s_bodyMats == null || s_hairMats == null)
                return;
            // An out-of-range index, for example 30 with 25 profiles, leaves the renderers as they
            // are.
            if (index < 0 || index >= Profiles.Length)
                return;

            (string Body, string Hair) profile = Profiles[index];
            // Profile sind aus dem geladenen Material-Set aufgebaut; ein Treffer fehlt
            // nur bei einem fehlgeschlagenen Bundle-Laden -- defensiv aussteigen.
            if (!s_bodyMats.TryGetValue(profile.Body, out var bodyMat) ||
                !s_hairMats.TryGetValue(profile.Hair, out var hairMat))
                return;

            // Without the includeInactive argument, renderers on inactive objects are not
            // repainted.
            foreach (var skinnedMesh in root.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                if (skinnedMesh.name == BodyRendererName)
                {
                    // sharedMaterials returns a copy of the array, so the change only takes effect
                    // when the array is assigned back.
                    var shared = skinnedMesh.sharedMaterials;
                    shared[0] = bodyMat;
                    skinnedMesh.sharedMaterials = shared;
                    continue;
                }

                var mats = skinnedMesh.sharedMaterials;
                bool changed = false;
                for (int i = 0; i < mats.Length; i++)
                {
                    // Empty slots and slots without the hair prefix are kept.
                    if (mats[i] == null || !mats[i].name.StartsWith(HairMatPrefix))
                        continue;
                    mats[i] = hairMat;
                    changed = true;
                }

                // The array is written back only when a hair slot was replaced.
                if (changed)
                    skinnedMesh.sharedMaterials = mats;
            }
        }
    }
}
