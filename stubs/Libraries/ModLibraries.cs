// Stand-ins for the mod libraries the plug-in builds on (ServerSync, ItemManager,
// CreatureManager, LocalizationManager), written from their callers. Each does its small real
// work through Harmony hooks on the game stand-ins: ItemManager adds the item and its recipe when
// the item database wakes, CreatureManager adds the creature, its food, drops and spawn data,
// LocalizationManager adds the plug-in's translation files to the current language.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace ServerSync
{
    public class ConfigSync
    {
        public static readonly List<ConfigSync> s_configSyncs = new List<ConfigSync>();

        public ConfigSync(string name)
        {
            Name = name;
            s_configSyncs.Add(this);
        }

        public string Name { get; }
        public string DisplayName { get; set; }
        public string CurrentVersion { get; set; }
        public string MinimumRequiredVersion { get; set; }
        public bool ModRequired { get; set; }
        public bool IsLocked { get; set; }
    }
}

namespace ItemManager
{
    public enum Configurability { Disabled = 0, Recipe = 1, Stats = 2, Drop = 4, Full = 7 }
    public enum CraftingTable { Disabled, Inventory, Workbench, Cauldron, Forge, ArtisanTable, StoneCutter }

    public class CraftingStationList
    {
        public readonly List<(CraftingTable table, int level)> Stations = new List<(CraftingTable, int)>();
        public void Add(CraftingTable table, int level) => Stations.Add((table, level));
    }

    public class RequiredResourceList
    {
        public readonly List<(string item, int amount)> Requirements = new List<(string, int)>();
        public void Add(string itemName, int amount) => Requirements.Add((itemName, amount));
    }

    public class Item
    {
        public static Configurability DefaultConfigurability = Configurability.Full;
        internal static readonly List<Item> s_items = new List<Item>();

        static Item() =>
            new Harmony("org.bepinex.helpers.ItemManager").Patch(AccessTools.Method(typeof(ObjectDB), "Awake"),
                postfix: new HarmonyMethod(typeof(Item), nameof(AddToObjectDB)));

        public Item(GameObject prefab)
        {
            Prefab = prefab;
            s_items.Add(this);
        }

        public GameObject Prefab { get; }
        public readonly CraftingStationList Crafting = new CraftingStationList();
        public readonly RequiredResourceList RequiredItems = new RequiredResourceList();

        private static readonly Dictionary<CraftingTable, string> s_stationPrefabs = new Dictionary<CraftingTable, string>
        {
            { CraftingTable.Workbench, "piece_workbench" }, { CraftingTable.Cauldron, "piece_cauldron" },
            { CraftingTable.Forge, "forge" }, { CraftingTable.ArtisanTable, "piece_artisanstation" },
            { CraftingTable.StoneCutter, "piece_stonecutter" },
        };

        private static void AddToObjectDB(ObjectDB __instance)
        {
            foreach (Item item in s_items)
            {
                if (!__instance.m_items.Contains(item.Prefab)) __instance.m_items.Add(item.Prefab);
                foreach ((CraftingTable table, int level) in item.Crafting.Stations)
                {
                    GameObject station = s_stationPrefabs.TryGetValue(table, out string name) ? ZNetScene.instance?.GetPrefab(name) : null;
                    __instance.m_recipes.Add(new Recipe
                    {
                        name = "Recipe_" + item.Prefab.name,
                        m_item = item.Prefab.GetComponent<ItemDrop>(),
                        m_craftingStation = station != null ? station.GetComponent<CraftingStation>() : null,
                        m_minStationLevel = level,
                        m_resources = item.RequiredItems.Requirements.Select(r => new Piece.Requirement
                            { m_resItem = __instance.GetItemPrefab(r.item)?.GetComponent<ItemDrop>(), m_amount = r.amount }).ToArray(),
                    });
                }
            }
        }
    }
}

namespace CreatureManager
{
    public enum SpawnArea { Center = 1, Edge = 2, Everywhere = 3 }

    public struct Range
    {
        public Range(float min, float max) { this.min = min; this.max = max; }
        public float min, max;
    }

    public class Drop
    {
        public Range Amount = new Range(1f, 1f);
        public float DropChance = 100f;
        public bool MultiplyDropByLevel = true;
    }

    public class DropList
    {
        public readonly Dictionary<string, Drop> drops = new Dictionary<string, Drop>();
        public Drop this[string prefabName] => drops.TryGetValue(prefabName, out Drop d) ? d : drops[prefabName] = new Drop();
    }

    public class Creature
    {
        internal static readonly List<Creature> s_creatures = new List<Creature>();

        static Creature()
        {
            var harmony = new Harmony("org.bepinex.helpers.CreatureManager");
            harmony.Patch(AccessTools.Method(typeof(ZNetScene), "Awake"), prefix: new HarmonyMethod(typeof(Creature), nameof(AddToZNetScene)));
            harmony.Patch(AccessTools.Method(typeof(ObjectDB), "Awake"), postfix: new HarmonyMethod(typeof(Creature), nameof(SetupWithItems)));
            harmony.Patch(AccessTools.Method(typeof(SpawnSystem), "Awake"), postfix: new HarmonyMethod(typeof(Creature), nameof(AddSpawn)));
        }

        public Creature(AssetBundle bundle, string prefabName)
        {
            Prefab = bundle.LoadAsset<GameObject>(prefabName);
            s_creatures.Add(this);
        }

        public GameObject Prefab { get; }
        public bool ConfigurationEnabled = true;
        public string FoodItems;
        public Heightmap.Biome Biome = Heightmap.Biome.Meadows;
        public SpawnArea SpecificSpawnArea = SpawnArea.Everywhere;
        public Range RequiredAltitude = new Range(5f, 1000f);
        public float SpawnChance = 100f;
        public int CheckSpawnInterval = 600;
        public int Maximum = 1;
        public bool CanHaveStars = true;
        public readonly DropList Drops = new DropList();

        private static void AddToZNetScene(ZNetScene __instance)
        {
            foreach (Creature c in s_creatures)
                if (!__instance.m_prefabs.Contains(c.Prefab)) __instance.m_prefabs.Add(c.Prefab);
        }

        private static void SetupWithItems(ObjectDB __instance)
        {
            foreach (Creature c in s_creatures)
            {
                MonsterAI ai = c.Prefab.GetComponent<MonsterAI>();
                if (ai != null && c.FoodItems != null)
                    ai.m_consumeItems = c.FoodItems.Split(',').Select(n => __instance.GetItemPrefab(n.Trim())?.GetComponent<ItemDrop>())
                        .Where(i => i != null).ToList();
                CharacterDrop drop = c.Prefab.GetComponent<CharacterDrop>() ?? c.Prefab.AddComponent<CharacterDrop>();
                drop.m_drops = c.Drops.drops.Select(kv => new CharacterDrop.Drop
                {
                    m_prefab = __instance.GetItemPrefab(kv.Key),
                    m_amountMin = (int)kv.Value.Amount.min,
                    m_amountMax = (int)kv.Value.Amount.max,
                    m_chance = kv.Value.DropChance / 100f,
                    m_levelMultiplier = kv.Value.MultiplyDropByLevel,
                }).Where(d => d.m_prefab != null).ToList();
            }
        }

        private static void AddSpawn(SpawnSystem __instance)
        {
            var list = new GameObject("CreatureManager Spawns").AddComponent<SpawnSystemList>();
            foreach (Creature c in s_creatures)
                list.m_spawners.Add(new SpawnSystem.SpawnData
                {
                    m_name = c.Prefab.name,
                    m_prefab = c.Prefab,
                    m_biome = c.Biome,
                    m_spawnChance = c.SpawnChance,
                    m_spawnInterval = c.CheckSpawnInterval,
                    m_maxSpawned = c.Maximum,
                    m_minAltitude = c.RequiredAltitude.min,
                    m_maxAltitude = c.RequiredAltitude.max,
                });
            __instance.m_spawnLists.Add(list);
        }
    }
}

namespace LocalizationManager
{
    // Loads the calling plug-in's translation files, embedded as translations/<Language>.yml with
    // one "key: text" line per word: English first, then the current language over it, again
    // whenever the game sets up a language.
    public static class Localizer
    {
        private static readonly List<Assembly> s_plugins = new List<Assembly>();
        private static bool s_hooked;

        public static void Load()
        {
            s_plugins.Add(Assembly.GetCallingAssembly());
            if (!s_hooked)
            {
                s_hooked = true;
                new Harmony("org.bepinex.helpers.LocalizationManager").Patch(AccessTools.Method(typeof(Localization), "SetupLanguage"),
                    postfix: new HarmonyMethod(typeof(Localizer), nameof(AddWords)));
            }
            AddWords(Localization.instance, Localization.instance.GetSelectedLanguage());
        }

        private static void AddWords(Localization __instance, string language)
        {
            foreach (Assembly plugin in s_plugins)
                foreach (string lang in new[] { "English", language }.Distinct())
                {
                    string resource = plugin.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("translations." + lang + ".yml"));
                    if (resource == null) continue;
                    using var reader = new StreamReader(plugin.GetManifestResourceStream(resource));
                    for (string line; (line = reader.ReadLine()) != null;)
                    {
                        int colon = line.IndexOf(':');
                        if (colon <= 0 || line.TrimStart().StartsWith("#")) continue;
                        __instance.AddWord(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim().Trim('"'));
                    }
                }
        }
    }
}
