/*
 * Sets up the mod in Awake. It binds the config entries and a controller binding for cycling
 * saddle parts, registers that key with Jotunn's InputManager, applies the Harmony patches and
 * starts the horse registration. Update polls every frame for the keyboard combination or the
 * controller binding. On a press, while the local player takes input and is looking at a saddle,
 * it sends the RPC "PelleTo_RequestCycleSaddleVariant" through the saddle's network view.
 * FormatCycleSaddlePartsKey builds the text shown for the binding in the current input mode.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using PelleTo.Horse;
using System;
using UnityEngine;
using Logger = Jotunn.Logger;
using Object = UnityEngine.Object;

namespace PelleTo;

[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
[BepInDependency(Jotunn.Main.ModGuid)]
public class Plugin : BaseUnityPlugin
{
    public const string PluginGuid = "PrileVio.VikingHorse";
    public const string PluginName = "Viking Horse";
    public const string PluginVersion = "1.0.7";

    /// <summary>
    /// Set at the start of Awake, so it is null until then.
    /// </summary>
    internal static BepInEx.Logging.ManualLogSource Log;

    internal static ConfigEntry<bool> EnableRunChopDamage;
    internal static ConfigEntry<bool> SuppressRunChopWood;

    internal static ConfigEntry<KeyCode> CycleSaddlePartsKey;
    internal static ConfigEntry<KeyCode> CycleSaddlePartsModifier;
    internal static ControllerBinding CycleSaddlePartsController;
    /// <summary>
    /// Kept so that Update can query ZInput by this button's Name.
    /// </summary>
    ButtonConfig _cycleSaddlePartsButton;

    void Awake()
    {
        Log = Logger;

        EnableRunChopDamage = Config.Bind("Horse", "EnableRunChopDamage", true,
            "Enables the horse's run-chop damage (clears small vegetation while riding at speed, "
            + "Asksvin-style). Disable to stop the horse from damaging/destroying vegetation entirely.");
        SuppressRunChopWood = Config.Bind("Horse", "SuppressRunChopWood", true,
            "Suppresses wood/item drops from bushes etc. destroyed by the horse's run-chop damage "
            + "while riding. Vegetation is still destroyed (path stays clear), just without loot.");

        // Together with the modifier below, the default combination is Shift + Q.
        CycleSaddlePartsKey = Config.Bind("Client", "CycleSaddlePartsKey", KeyCode.Q,
            "Key to cycle through the horse's optional saddle parts (fur carpet / pad) while "
            + "looking at the saddle, next to the existing Use/Remove saddle prompts.");
        CycleSaddlePartsModifier = Config.Bind("Client", "CycleSaddlePartsModifier", KeyCode.LeftShift,
            "Modifier key that must be held together with CycleSaddlePartsKey. Set to 'None' to "
            + "use CycleSaddlePartsKey alone.");
        // Default: the button vanilla uses to hide your weapon, held together with block.
        CycleSaddlePartsController = ControllerBinding.Bind(Config, "Client", "CycleSaddleParts",
            "cycles through the horse's optional saddle parts while looking at the saddle",
            ControllerButton.HideWeapon, true);

        // Registered with Jotunn so the key can be read through ZInput.
        _cycleSaddlePartsButton = new ButtonConfig
        {
            Name = "PelleTo_CycleSaddleParts",
            Config = CycleSaddlePartsKey,
        };
        // Once added, the key can be read by name through ZInput.GetButtonDown in Update.
        InputManager.Instance.AddButton(PluginGuid, _cycleSaddlePartsButton);

        // Patches every Harmony-annotated class in this assembly.
        new Harmony(PluginGuid).PatchAll();

        HorseCreature.Register();
    }

    void Update()
    {
        // Q pressed this frame counts only while the modifier is held (for example LeftShift). A
        // modifier of None skips the held check.
        var keyPressed = ZInput.GetButtonDown(_cycleSaddlePartsButton.Name) &&
                         (CycleSaddlePartsModifier.Value == KeyCode.None || Input.GetKey(CycleSaddlePartsModifier.Value));
        // Also false unless a gamepad is active, and, with WithBlock on, unless block is held.
        var controllerPressed = CycleSaddlePartsController.Down();
        if (!keyPressed && !controllerPressed) return;
        // Presses are ignored when there is no local player or it is not taking input.
        if (Player.m_localPlayer == null || !Player.m_localPlayer.TakeInput()) return;

        var hoverObject = Player.m_localPlayer.GetHoverObject();
        var sadle = hoverObject != null ? hoverObject.GetComponentInParent<Sadle>() : null;
        if (sadle == null) return; // only act while looking at a saddle, not on keypress alone

        // Keep the controller press from also reaching the button's vanilla action
        // (nothing to consume for a keyboard press).
        if (controllerPressed) CycleSaddlePartsController.Consume();

        // The RPC goes out with no arguments. Nothing is sent when the saddle has no valid network
        // view.
        var nview = sadle.GetComponentInParent<ZNetView>();
        if (nview != null && nview.IsValid())
            nview.InvokeRPC("PelleTo_RequestCycleSaddleVariant");
    }

    /// <summary>Displays the cycle binding for the dialog: the controller glyphs while a gamepad is
    /// active, otherwise whatever is bound on keyboard/mouse (e.g. "Shift + Q").</summary>
    internal static string FormatCycleSaddlePartsKey()
    {
        // Falls back to the keyboard text when the controller button is None or the active scheme
        // has no icon, since Glyphs then returns empty.
        if (ZInput.IsGamepadActive())
        {
            var glyph = CycleSaddlePartsController.Glyphs();
            if (!string.IsNullOrEmpty(glyph)) return glyph;
        }

        // Humanized names only; mouse buttons keep their raw names.
        var key = FormatKeyName(CycleSaddlePartsKey.Value);
        // Example: the defaults LeftShift and Q give "Shift + Q", and a modifier of None gives
        // just "Q".
        return CycleSaddlePartsModifier.Value == KeyCode.None
            ? key
            : FormatKeyName(CycleSaddlePartsModifier.Value) + " + " + key;
    }

    /// <summary>
    /// Only modifier keys are shortened. Every other KeyCode uses its enum name, so Mouse0 stays
    /// "Mouse0".
    /// </summary>
    static string FormatKeyName(KeyCode key) => key switch
    {
        KeyCode.LeftShift    or KeyCode.RightShift   => "Shift",
        KeyCode.LeftControl  or KeyCode.RightControl => "Ctrl",
        KeyCode.LeftAlt      or KeyCode.RightAlt     => "Alt",
        _                                            => key.ToString(),
    };
}
