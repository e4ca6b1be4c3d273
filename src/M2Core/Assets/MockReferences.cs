/*
 * Swaps placeholder references on a prefab and all its children, inactive ones included, for the
 * game's assets, changing the prefab in place. Material slots on renderers are handled first. Then
 * each component's fields are read by reflection, from its own class up through its base classes
 * short of Component, and GameObject fields and the prefab entries of EffectList fields are
 * checked. A placeholder's name, minus the prefix, goes to AssetLookup.Find; one with no match
 * stays as it is and is counted, so a later call can still resolve it.
 */
using System.Reflection;
using UnityEngine;

namespace M2Core.Assets
{
    // A prefab made outside the game refers to the game's own assets through placeholders named
    // "M2mock_" + the asset's name: materials on its renderers, and prefabs in its components'
    // fields and effect lists. Resolve swaps each for the game's asset of that name.
    public static class MockReferences
    {
        public const string Prefix = "M2mock_";

        // Returns how many placeholders are still unresolved; 0 once all are.
        public static int Resolve(GameObject prefab)
        {
            // A null prefab returns 0, the same as a prefab with nothing left to resolve.
            if (prefab == null)
                return 0;

            int missing = 0;
            foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>(true))
            {
                Material[] materials = renderer.sharedMaterials;
                bool changed = false;
                for (int i = 0; i < materials.Length; i++)
                {
                    if (!IsMock(materials[i]))
                        continue;
                    // The prefix is cut off before the lookup: a slot holding "M2mock_Stone" asks
                    // for the material named "Stone".
                    Material real = AssetLookup.Find<Material>(materials[i].name.Substring(Prefix.Length));
                    if (real == null) { missing++; continue; }
                    materials[i] = real;
                    changed = true;
                }
                // Unity's sharedMaterials getter returns a copy of the array, so edits only take
                // effect once assigned back; the assignment is skipped when no slot changed.
                if (changed)
                    renderer.sharedMaterials = materials;
            }

            // DeclaredOnly, together with the walk up BaseType, reads each class's own fields
            // exactly once, including private fields of base classes that GetFields on the derived
            // type alone would not return.
            foreach (Component component in prefab.GetComponentsInChildren<Component>(true))
                for (System.Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public
                        | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.FieldType == typeof(GameObject))
                        {
                            var value = (GameObject)field.GetValue(component);
                            if (!IsMock(value))
                                continue;
                            GameObject real = AssetLookup.Find<GameObject>(value.name.Substring(Prefix.Length));
                            if (real == null) missing++;
                            else field.SetValue(component, real);
                        }
                        else if (field.FieldType == typeof(EffectList) && field.GetValue(component) is EffectList effects)
                        {
                            // The entries are changed inside the existing list, so the component
                            // keeps its own EffectList object.
                            foreach (EffectList.EffectData effect in effects.m_effectPrefabs)
                            {
                                if (!IsMock(effect.m_prefab))
                                    continue;
                                GameObject real = AssetLookup.Find<GameObject>(effect.m_prefab.name.Substring(Prefix.Length));
                                if (real == null) missing++;
                                else effect.m_prefab = real;
                            }
                        }
                    }
            return missing;
        }

        /// <summary>
        /// Empty material slots and unset fields are null and count as not placeholders.
        /// </summary>
        private static bool IsMock(Object asset) => asset != null && asset.name.StartsWith(Prefix);
    }
}
