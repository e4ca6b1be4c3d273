/*
 * BepInEx entry point for the horse mod. Awake binds the config entries, applies the Harmony
 * patches and then registers the horse content. Each frame, Update checks the keyboard combination
 * and the controller binding; on a press while the local player hovers something under a Sadle, it
 * sends an RPC through the saddle's ZNetView. FormatCycleSaddlePartsKey builds the prompt text for
 * the same binding, and Sync sets the ServerSync options for the mod.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using M2Core.Config;
using ServerSync;
using UnityEngine;

namespace PelleTo
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "M2Valheim.VikingHorse";
        public const string PluginName = "Viking Horse";
        public const string PluginVersion = "1.1.0";

        internal static ManualLogSource Log;

        private void Awake()
        {
            // Set first so that everything later in Awake, including Register's error messages,
            // can log.
            Log = Logger;

            LocalizationManager.Localizer.Load();

            EnableRunChopDamage = Config.Bind("Horse", "EnableRunChopDamage", true,
                "Enables the horse's run-chop damage (clears small vegetation while riding "
                + "at speed, Asksvin-style). Disable to stop the horse from damaging/"
                + "destroying vegetation entirely.");
            SuppressRunChopWood = Config.Bind("Horse", "SuppressRunChopWood", true,
                "Suppresses wood/item drops from bushes etc. destroyed by the horse's "
                + "run-chop damage while riding. Vegetation is still destroyed "
                + "(path stays clear), just without loot.");

            CycleSaddlePartsKey = Config.Bind("Client", "CycleSaddlePartsKey", KeyCode.Q,
                "Key to cycle through the horse's optional saddle parts (fur carpet / pad) "
                + "while looking at the saddle, next to the existing Use/Remove saddle prompts.");
            CycleSaddlePartsModifier = Config.Bind(
                "Client", "CycleSaddlePartsModifier", KeyCode.LeftShift,
                "Modifier key that must be held together with CycleSaddlePartsKey. "
                + "Set to 'None' to use CycleSaddlePartsKey alone.");
            // Creates two Client entries, CycleSaddlePartsController and
            // CycleSaddlePartsControllerWithBlock, defaulting to HideWeapon with the block button
            // held.
            CycleSaddlePartsController = ControllerBinding.Bind(Config, "Client",
                name: "CycleSaddleParts",
                does: "cycles through the horse's optional saddle parts while looking at the saddle",
                button: ControllerButton.HideWeapon, withBlock: true);

            new Harmony(PluginGuid).PatchAll();
            PelleTo.Horse.HorseCreature.Register();
        }

        private void Update()
        {
            // The modifier is read with Input.GetKey, so it only has to be held while the key goes
            // down; with the defaults this means Shift held, then Q pressed. None means the key
            // alone.
            bool keyboardPressed = ZInput.GetKeyDown(CycleSaddlePartsKey.Value, true)
                && (CycleSaddlePartsModifier.Value == KeyCode.None
                    || Input.GetKey(CycleSaddlePartsModifier.Value));
            bool controllerPressed = CycleSaddlePartsController.Down();

            // The press check runs first, so the player and hover lookups happen only on frames
            // with a press.
            if (!keyboardPressed && !controllerPressed)
                return;

            var player = Player.m_localPlayer;
            if (player == null || !player.TakeInput())
                return;

            var hoverObject = player.GetHoverObject();
            // GetComponentInParent also matches a Sadle on the hovered object itself, so hovering
            // any child of the saddle counts.
            var sadle = hoverObject != null ? hoverObject.GetComponentInParent<Sadle>() : null;
            if (sadle == null)
                return;

            // Consumed only when the press is actually used here; Consume itself acts only when
            // the binding requires the block button.
            if (controllerPressed)
                CycleSaddlePartsController.Consume();

            ZNetView netView = sadle.GetComponentInParent<ZNetView>();
            // The RPC name has to match the name its handler registers under on this ZNetView.
            if (netView != null && netView.IsValid())
                netView.InvokeRPC("PelleTo_RequestCycleSaddleVariant");
        }

        // Hover text for the cycle prompt: the controller binding's glyphs while a gamepad
        // is in use and a controller button is bound, otherwise the keyboard key's name,
        // with the modifier in front when one is set.
        internal static string FormatCycleSaddlePartsKey()
        {
            // With a gamepad active but the controller button set to None, Glyphs returns an empty
            // string and the keyboard text is used instead.
            if (ZInput.IsGamepadActive())
            {
                var glyphs = CycleSaddlePartsController.Glyphs();
                if (!string.IsNullOrEmpty(glyphs))
                    return glyphs;
            }

            string keyName = FormatKeyName(CycleSaddlePartsKey.Value);
            // With the defaults, LeftShift and Q, this gives "Shift + Q".
            return CycleSaddlePartsModifier.Value == KeyCode.None
                ? keyName
                : FormatKeyName(CycleSaddlePartsModifier.Value) + " + " + keyName;
        }

        private static string FormatKeyName(KeyCode key)
        {
            switch (key)
            {
                case KeyCode.LeftShift:
                case KeyCode.RightShift:
                    return "Shift";
                case KeyCode.LeftControl:
                case KeyCode.RightControl:
                    return "Ctrl";
                case KeyCode.LeftAlt:
                case KeyCode.RightAlt:
                    return "Alt";
                default:
                    // Any other key uses its enum name, for example KeyCode.Q gives "Q".
                    return key.ToString();
            }
        }

        internal static ConfigEntry<bool> EnableRunChopDamage;
        internal static ConfigEntry<bool> SuppressRunChopWood;
        internal static ConfigEntry<KeyCode> CycleSaddlePartsKey;
        internal static ConfigEntry<KeyCode> CycleSaddlePartsModifier;
        internal static ControllerBinding CycleSaddlePartsController;

        /// <summary>
        /// Static, so it is created when the class is first used, before Awake runs; ModRequired
        /// and IsLocked are ServerSync flags, and the minimum version comes from
        /// ModVersion.SameMinorMinimum applied to PluginVersion.
        /// </summary>
        internal static readonly ConfigSync Sync = new ConfigSync(PluginGuid)
        {
            DisplayName = PluginName,
            CurrentVersion = PluginVersion,
            MinimumRequiredVersion = ModVersion.SameMinorMinimum(PluginVersion),
            ModRequired = true,
            IsLocked = true
        };
    }
}
