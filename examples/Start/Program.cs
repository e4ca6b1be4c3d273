// The start: what the plug-in loader does (create the plug-in, Awake once, Update each frame),
// then the game waking its scene and item database, which the plug-in hooked.
using System;
using System.Linq;
using HarmonyLib;
using UnityEngine;

new GameObject("BepInEx_Manager").AddComponent<PelleTo.Plugin>();
for (int frame = 0; frame < 3; frame++)
    Frame.Run();

Console.WriteLine("Patched: " + Harmony.GetAllPatchedMethods().Count() + " game methods");
new GameObject("ObjectDB").AddComponent<ObjectDB>();
new GameObject("_GameMain").AddComponent<ZNetScene>();
Console.WriteLine("Horse registered: " + (ZNetScene.instance.GetPrefab("PelleTo") != null));
Console.WriteLine("Ragdoll registered: " + (ZNetScene.instance.GetPrefab("PelleTo_Ragdoll") != null));
Console.WriteLine("Saddle item registered: " + ObjectDB.instance.m_items.Any(i => i.name == "SaddlePelleTo"));
