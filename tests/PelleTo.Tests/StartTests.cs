/*
 * Checks what the plug-in's Awake left in the shared World. That covers Harmony patches on
 * Player.AttachStart and Vagon.Interact, the PelleTo horse and ragdoll prefabs, the SaddlePelleTo
 * item and recipe, and the minimum version synced to peers.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace PelleTo.Tests
{
    [Collection("World")]
    public class StartTests
    {
        private readonly World _world;
        public StartTests(World world) { _world = world; }

        [Fact]
        public void AwakeAppliesPatchesAndRegistersHorseSaddleAndRagdoll()
        {
            // Each patched method is named as its declaring type, a dot and the method name.
            var patched = Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).ToList();
            Assert.Contains("Player.AttachStart", patched);
            Assert.Contains("Vagon.Interact", patched);

            GameObject horse = ZNetScene.instance.GetPrefab("PelleTo");
            Assert.NotNull(horse);
            Assert.Equal("$pelleto", horse.GetComponent<Character>().m_name);
            Assert.NotNull(ZNetScene.instance.GetPrefab("PelleTo_Ragdoll"));

            Recipe recipe = ObjectDB.instance.m_recipes.Single(r => r.m_item.name == "SaddlePelleTo");
            Assert.Equal(3, recipe.m_minStationLevel);
            // Assert.Equal compares the resources in order, so their order is checked too.
            Assert.Equal(new[] { "LeatherScraps:10", "DeerHide:5", "Bronze:3" },
                recipe.m_resources.Select(r => r.m_resItem.name + ":" + r.m_amount));
            Assert.Contains(ObjectDB.instance.m_items, i => i.name == "SaddlePelleTo");

            // The minimum version is the same-minor form of a version, "1.1.0".
            Assert.Equal("1.1.0", Plugin.Sync.MinimumRequiredVersion);
        }
    }
}
