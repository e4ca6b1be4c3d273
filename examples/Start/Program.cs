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

// One horse: its coat (kept on its ZDO), then the player looks at its saddle and presses
// Shift + Q, which cycles the saddle parts.
new GameObject("SpawnSystem").AddComponent<SpawnSystem>();
GameObject horse = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("PelleTo"), Vector3.zero, Quaternion.identity);
horse.GetComponent<Character>().SetTamed(true);
horse.GetComponent<Tameable>().SetSaddle(true);
Console.WriteLine("Coat: body material "
    + horse.transform.Find("Visual/Viking_Horse_LOD0").GetComponent<Renderer>().sharedMaterial.name);

var playerObject = new GameObject("Player");
playerObject.AddComponent<ZNetView>();
Player.m_localPlayer = playerObject.AddComponent<Player>();
Player.m_localPlayer.m_hovering = horse.GetComponentInChildren<Sadle>().gameObject;
for (int press = 1; press <= 2; press++)
{
    Input.Press(KeyCode.LeftShift);
    Input.Press(KeyCode.Q);
    Frame.Run();
    Console.WriteLine("Shift + Q: fur shown " + horse.transform.Find("Visual/Fur_Carpet_LOD0").gameObject.activeSelf
        + ", pad shown " + horse.transform.Find("Visual/Pad_LOD0").gameObject.activeSelf);
}
