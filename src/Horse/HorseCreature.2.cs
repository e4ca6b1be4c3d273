/*
 * Registers the horse creature, its saddle item and ragdoll prefab, and the text keys they use,
 * all from an asset bundle embedded in the assembly. Register runs from the plugin's Awake: it
 * adds the translations right away and subscribes AddCreature to Jotunn's vanilla-creatures event.
 * AddCreature unsubscribes itself, loads the bundle and registers the creature. It then registers
 * the saddle and ragdoll and hands the bundle to HorseCoatVariants, before unloading it with false
 * so the loaded assets stay alive. A missing bundle or creature prefab stops everything, while a
 * missing saddle or ragdoll only logs an error.
 */
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using PelleTo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PelleTo.Horse;

/// <summary>
/// Registers the custom horse creature, its saddle item and ragdoll prefab from the embedded
/// asset bundle, plus the translations they use.
/// </summary>
internal static class HorseCreature
{
    /// <summary>
    /// Matched with EndsWith against the manifest resource names, so any prefix in front of
    /// "pelleto" is accepted.
    /// </summary>
    const string BundleName = "pelleto";
    const string PrefabName = "PelleTo";
    const string CreatureName = "$pelleto";
    const string SaddlePrefabName = "SaddlePelleTo";
    const string RagdollPrefabName = "PelleTo_Ragdoll";

    /// <summary>
    /// Adds the text keys at once, but creature and bundle work waits until Jotunn raises
    /// OnVanillaCreaturesAvailable.
    /// </summary>
    public static void Register()
    {
        // Tooltip name shown by Valheim for this creature.
        var english = Jotunn.Managers.LocalizationManager.Instance.GetLocalization();
        // Every language is added through the same localization object; the "$pelleto" creature
        // name uses the "pelleto" key.
        english.AddTranslation("English", new Dictionary<string, string> {
            { "pelleto", "Horse" },
            { "item_saddlepelleto", "Horse Saddle" },
            { "item_saddlepelleto_description", "A saddle for riding your horse." },
            { "pelleto_cyclesaddleparts", "Toggle saddle parts" },
        });
        english.AddTranslation("German", new Dictionary<string, string> {
            { "pelleto", "Pferd" },
            { "item_saddlepelleto", "Pferdesattel" },
            { "item_saddlepelleto_description", "Ein Sattel, um dein Pferd zu reiten." },
            { "pelleto_cyclesaddleparts", "Sattelteile umschalten" },
        });
        english.AddTranslation("Chinese", new Dictionary<string, string> {
            { "pelleto", "马" },
            { "item_saddlepelleto", "马鞍" },
            { "item_saddlepelleto_description", "用来骑马的马鞍。" },
            { "pelleto_cyclesaddleparts", "切换马鞍部件" },
        });
        english.AddTranslation("Russian", new Dictionary<string, string> {
            { "pelleto", "Лошадь" },
            { "item_saddlepelleto", "Седло для лошади" },
            { "item_saddlepelleto_description", "Седло, чтобы ездить верхом на лошади." },
            { "pelleto_cyclesaddleparts", "Переключить части седла" },
        });
        // A single dictionary is reused for both Portuguese variants, so they always show
        // identical text.
        var portuguese = new Dictionary<string, string> {
            { "pelleto", "Cavalo" },
            { "item_saddlepelleto", "Sela de cavalo" },
            { "item_saddlepelleto_description", "Uma sela para montar seu cavalo." },
            { "pelleto_cyclesaddleparts", "Alternar partes da sela" },
        };
        english.AddTranslation("Portuguese_Brazilian", portuguese);
        english.AddTranslation("Portuguese_European", portuguese);

        // AddCreature runs when the event fires, not during Awake.
        CreatureManager.OnVanillaCreaturesAvailable += AddCreature;
    }

    static void AddCreature()
    {
        // Unsubscribing first means a later firing of the event cannot load the bundle or register
        // the creature a second time.
        CreatureManager.OnVanillaCreaturesAvailable -= AddCreature;

        // Asset bundle is embedded in the dll (no separate file needed).
        var assembly = Assembly.GetExecutingAssembly();
        // If several resource names end with the bundle name, the first one listed is used.
        var resource = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(BundleName));
        if (resource == null)
        {
            Plugin.Log.LogError("[PelleTo] Embedded resource '" + BundleName + "' nicht gefunden.");
            return;
        }
        AssetBundle bundle;
        using (var stream = assembly.GetManifestResourceStream(resource))
        {
            // The whole resource is copied into memory for LoadFromMemory, and the stream is
            // disposed when the using block ends.
            var bytes = new byte[stream.Length];
            stream.Read(bytes, 0, bytes.Length);
            bundle = AssetBundle.LoadFromMemory(bytes);
        }
        if (bundle == null)
        {
            Plugin.Log.LogError("[PelleTo] AssetBundle konnte nicht geladen werden.");
            return;
        }

        // The baked prefab already carries its components.
        var prefab = bundle.LoadAsset<GameObject>(PrefabName);

        // Nothing has been registered yet, so the bundle is unloaded without keeping any state and
        // the method returns.
        if (prefab == null)
        {
            Plugin.Log.LogError("[PelleTo] Prefab '" + PrefabName + "' nicht im Bundle gefunden.");
            bundle.Unload(false);
            return;
        }

        // Creature config: consumable food, drops and Meadows spawn.
        var creatureConfig = new CreatureConfig
        {
            Name = CreatureName,
            Faction = Character.Faction.AnimalsVeg,
        };
        creatureConfig.AddConsumable("Dandelion");
        // A chance of 100 always drops 1 to 2 meat and 1 to 2 hide, and LevelMultiplier false
        // keeps higher-level horses from dropping more.
        creatureConfig.AddDropConfig(new DropConfig { Item = "DeerMeat", Chance = 100f, MinAmount = 1, MaxAmount = 2, LevelMultiplier = false });
        creatureConfig.AddDropConfig(new DropConfig { Item = "DeerHide", Chance = 100f, MinAmount = 1, MaxAmount = 2, LevelMultiplier = false });

        // At most one horse from this spawner at a time, with a 5 percent chance every 600
        // seconds, only in the median area of the Meadows and at altitude 2 or above.
        creatureConfig.AddSpawnConfig(new SpawnConfig
        {
            Name = "PelleTo_MeadowsSpawn",
            SpawnChance = 5f,
            SpawnInterval = 600f,
            SpawnDistance = 30f,
            MaxSpawned = 1,
            Biome = Heightmap.Biome.Meadows,
            BiomeArea = Heightmap.BiomeArea.Median,
            MinAltitude = 2f
        });

        // With fixReference true, Jotunn swaps the prefab's mock references for the matching
        // vanilla assets.
        CreatureManager.Instance.AddCreature(new CustomCreature(prefab, fixReference: true, creatureConfig));

        // The bundle also carries the saddle item's prefab and the horse's ragdoll.
        RegisterSaddleItem(bundle);
        RegisterRagdollPrefab(bundle);
        // Must run before the Unload below, because the coat, hair and reins materials are loaded
        // from this bundle.
        HorseCoatVariants.LoadMaterials(bundle); // coat + hair as materials
        bundle.Unload(false);
    }

    /// <summary>
    /// Registers the saddle item like a crafted item: the bundle's own <c>SaddlePelleTo</c>
    /// prefab, crafted at the workbench (level 3).
    /// </summary>
    static void RegisterSaddleItem(AssetBundle bundle)
    {
        // If the saddle is missing, only an error is logged; the creature stays registered.
        var prefab = bundle.LoadAsset<GameObject>(SaddlePrefabName);
        if (prefab == null)
        {
            Plugin.Log.LogError("[PelleTo] Prefab '" + SaddlePrefabName + "' nicht im Bundle gefunden.");
            return;
        }

        // Crafted at a level 3 workbench from 10 LeatherScraps, 5 DeerHide and 3 Bronze.
        var itemConfig = new ItemConfig
        {
            CraftingStation = "piece_workbench",
            MinStationLevel = 3,
            Requirements = new[]
            {
                new RequirementConfig { Item = "LeatherScraps", Amount = 10 },
                new RequirementConfig { Item = "DeerHide", Amount = 5 },
                new RequirementConfig { Item = "Bronze", Amount = 3 },
            },
        };
        ItemManager.Instance.AddItem(new CustomItem(prefab, fixReference: true, itemConfig));
    }

    /// <summary>
    /// Registers the horse's ragdoll (the bundle's <c>PelleTo_Ragdoll</c> prefab) as a plain prefab.
    /// </summary>
    static void RegisterRagdollPrefab(AssetBundle bundle)
    {
        var prefab = bundle.LoadAsset<GameObject>(RagdollPrefabName);
        if (prefab == null)
        {
            Plugin.Log.LogError("[PelleTo] Prefab '" + RagdollPrefabName + "' nicht im Bundle gefunden.");
            return;
        }
        // Added with no item or creature config, only with its references fixed.
        PrefabManager.Instance.AddPrefab(new CustomPrefab(prefab, fixReference: true));
    }
}
