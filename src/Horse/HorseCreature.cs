using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace PelleTo.Horse
{
    internal static class HorseCreature
    {
        internal static GameObject Prefab { get; private set; }

        private const string BundleName = "pelleto";
        private const string PrefabName = "PelleTo";
        // Localization token for the creature's name.
        private const string CreatureName = "$pelleto";
        // Saddle item prefab name.
        private const string SaddlePrefabName = "SaddlePelleTo";
        // Death-ragdoll prefab, registered as a plain prefab.
        private const string RagdollPrefabName = "PelleTo_Ragdoll";

        // Spawn distance, in metres.
        internal const float SpawnDistance = 30f;

        // Valheim's creature shader, taken at runtime from a vanilla material ('lox')
        // rather than shipped in the bundle.
        private const string CreatureShaderSource = "lox";
        private const string CreatureShaderName = "Custom/Creature";

        // Prefabs carrying 'M2mock_' placeholders, resolved via M2Core.Assets.MockReferences
        // once the game database exists.
        private static readonly List<GameObject> s_withPlaceholders = new List<GameObject>();

        private static bool s_placeholdersResolved;
        private static bool s_creatureShaderApplied;

        public static void Register()
        {
            // Items get no config entries of their own.
            ItemManager.Item.DefaultConfigurability = ItemManager.Configurability.Disabled;

            AssetBundle bundle = M2Core.Assets.EmbeddedResources.LoadBundle(Assembly.GetExecutingAssembly(), BundleName);
            if (bundle == null)
            {
                Plugin.Log.LogError("[PelleTo] Embedded resource 'pelleto' nicht gefunden oder nicht ladbar.");
                return;
            }

            var prefab = bundle.LoadAsset<GameObject>(PrefabName);
            if (prefab == null)
            {
                Plugin.Log.LogError("[PelleTo] Prefab 'PelleTo' nicht im Bundle gefunden.");
                // Unload(false) keeps assets already loaded from the bundle alive.
                bundle.Unload(false);
                return;
            }

            // Everything that loads from the bundle has to come before the Unload below.
            RegisterCreature(bundle, prefab);
            RegisterSaddleItem(bundle);
            RegisterRagdollPrefab(bundle);

            HorseCoatVariants.LoadMaterials(bundle);

            bundle.Unload(false);

            // Fires on every game database load, not only the first; the two flags stop repeated
            // work.
            M2Core.Content.GameData.ObjectDbReady += ResolvePlaceholders;
        }

        private static void RegisterCreature(AssetBundle bundle, GameObject prefab)
        {
            var creature = prefab.GetComponent<Character>();
            creature.m_name = CreatureName;
            creature.m_faction = Character.Faction.Passive;

            Prefab = prefab;
            // Listed here so the shader pass and the placeholder resolving also cover the
            // creature.
            s_withPlaceholders.Add(prefab);

            var config = new CreatureManager.Creature(bundle, PrefabName)
            {
                ConfigurationEnabled = false,
                FoodItems = "Dandelion",
                // Open grassland, not the mountains.
                Biome = Heightmap.Biome.Meadows,
                SpecificSpawnArea = CreatureManager.SpawnArea.Center,
                RequiredAltitude = new CreatureManager.Range(2f, 1000f),
                SpawnChance = 5f,
                CheckSpawnInterval = 600,
                Maximum = 1,
                CanHaveStars = false,
            };

            // Death drops: 1-2 deer meat and 1-2 deer hide, always dropped, not scaled by level.
            foreach (string drop in new[] { "DeerMeat", "DeerHide" })
            {
                // Fixed 1-2 of each at 100% chance, the same at any level.
                var entry = config.Drops[drop];
                entry.Amount = new CreatureManager.Range(1f, 2f);
                entry.DropChance = 100f;
                entry.MultiplyDropByLevel = false;
            }
        }

        private static void RegisterSaddleItem(AssetBundle bundle)
        {
            GameObject saddlePrefab = bundle.LoadAsset<GameObject>(SaddlePrefabName);
            if (saddlePrefab == null)
            {
                Plugin.Log.LogError("[PelleTo] Prefab '" + SaddlePrefabName + "' nicht im Bundle gefunden.");
                return;
            }

            // A saddle without a name gets a token made from its prefab name.
            var shared = saddlePrefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            // Example: "SaddlePelleTo" becomes "$SaddlePelleTo".
            if (string.IsNullOrEmpty(shared.m_name))
                shared.m_name = "$" + saddlePrefab.name;

            s_withPlaceholders.Add(saddlePrefab);

            // Crafted at a level-3 workbench from leather scraps, deer hide and bronze.
            var saddleItem = new ItemManager.Item(saddlePrefab);
            saddleItem.Crafting.Add(ItemManager.CraftingTable.Workbench, 3);
            saddleItem.RequiredItems.Add("LeatherScraps", 10);
            saddleItem.RequiredItems.Add("DeerHide", 5);
            saddleItem.RequiredItems.Add("Bronze", 3);
        }

        private static void RegisterRagdollPrefab(AssetBundle bundle)
        {
            GameObject ragdollPrefab = bundle.LoadAsset<GameObject>(RagdollPrefabName);
            if (ragdollPrefab == null)
            {
                Plugin.Log.LogError("[PelleTo] Prefab '" + RagdollPrefabName + "' nicht im Bundle gefunden.");
                return;
            }

            M2Core.Content.Prefabs.Register(ragdollPrefab);
            s_withPlaceholders.Add(ragdollPrefab);
        }

        // Runs when the game database is ready: applies the creature shader, then resolves
        // the 'M2mock_' placeholders of the creature, the saddle and the ragdoll. Once
        // everything has resolved, later calls skip the resolving.
        private static void ResolvePlaceholders()
        {
            // Runs before the early return, so the shader is retried on later loads even once the
            // placeholders are resolved. Running before resolving also means the gathered
            // materials are still the bundle's own; placeholders are skipped by their "M2mock_"
            // name.
            ApplyCreatureShader();

            if (s_placeholdersResolved)
                return;

            int missing = 0;
            foreach (GameObject prefab in s_withPlaceholders)
                missing += M2Core.Assets.MockReferences.Resolve(prefab);

            // If any placeholder is still unresolved, the next ready event goes through every
            // prefab again.
            s_placeholdersResolved = missing == 0;
        }

        // Switches the coat materials and every material on the registered prefabs to
        // Valheim's creature shader; see CreatureShaderSource. Runs once successfully.
        private static void ApplyCreatureShader()
        {
            if (s_creatureShaderApplied || Prefab == null)
                return;

            Material source = M2Core.Assets.AssetLookup.Find<Material>(CreatureShaderSource);
            Shader shader = source != null ? source.shader : null;
            // The name check rejects the lookup material if it turns out to use some other shader.
            if (shader == null || shader.name != CreatureShaderName)
            {
                Plugin.Log.LogWarning(
                    "[PelleTo] Valheims '" + CreatureShaderName + "' ueber '" + CreatureShaderSource + "' "
                    + "nicht gefunden -- naechster Versuch beim naechsten Weltstart.");
                return;
            }

            // A set, so materials shared by several renderers are switched once and counted once.
            var materials = new HashSet<Material>(HorseCoatVariants.AllMaterials);
            foreach (GameObject prefab in s_withPlaceholders)
                foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>(true))
                    materials.UnionWith(renderer.sharedMaterials);

            int count = 0;
            foreach (Material material in materials)
            {
                if (material == null || material.name.StartsWith("M2mock_") || !NeedsCreatureShader(material.shader))
                    continue;
                // Changes the material asset itself, so every renderer that uses it follows.
                material.shader = shader;
                count++;
            }

            // Set even when no material needed changing.
            s_creatureShaderApplied = true;
            Plugin.Log.LogInfo(
                "[PelleTo] " + count + " Materialien auf Valheims '" + CreatureShaderName + "' umgestellt.");
        }

        // Missing shaders, the bundle's own copy of the creature shader and the error shader
        // are replaced; any other shader is left alone.
        private static bool NeedsCreatureShader(Shader shader) =>
            shader == null || shader.name == CreatureShaderName
            || shader.name == "Hidden/InternalErrorShader";
    }
}
