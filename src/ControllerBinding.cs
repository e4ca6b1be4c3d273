using BepInEx.Configuration;
using UnityEngine;

namespace PelleTo;

// A gamepad binding: a controller button plus whether the block button must be held with it.
internal sealed class ControllerBinding
{
    public readonly ConfigEntry<ControllerButton> Button;
    public readonly ConfigEntry<bool> WithBlock;

    private ControllerBinding(ConfigEntry<ControllerButton> button, ConfigEntry<bool> withBlock)
    {
        Button = button;
        WithBlock = withBlock;
    }

    /// <summary>
    /// Creates two entries in the section, keyed name + "Controller" and name +
    /// "ControllerWithBlock", so renaming name moves users' saved settings to new keys.
    /// </summary>
    public static ControllerBinding Bind(ConfigFile config, string section, string name,
        string does, ControllerButton button, bool withBlock)
    {
        return new ControllerBinding(
            config.Bind(section, name + "Controller", button,
                "Controller button that " + does + ". "
                + "HideWeapon, SecondaryAttack and Run are Valheim's own actions and follow the "
                + "controller layout chosen in the game's settings; the others are fixed buttons, "
                + "which may also do something else in the game. None: no controller button."),
            config.Bind(section, name + "ControllerWithBlock", withBlock,
                "Whether the block button has to be held together with the controller button above "
                + "(the button Valheim uses for its own controller combinations)."));
    }

    // Null for ControllerButton.None.
    public string ZInputName
    {
        get
        {
            // Only the buttons listed map to a ZInput name; None and any other value give null,
            // which Down, Held, Consume and Glyphs all treat as unbound.
            switch (Button.Value)
            {
                case ControllerButton.HideWeapon:      return "JoyHide";
                case ControllerButton.SecondaryAttack: return "JoySecondaryAttack";
                case ControllerButton.Run:             return "JoyRun";
                case ControllerButton.A:               return "JoyButtonA";
                case ControllerButton.B:               return "JoyButtonB";
                case ControllerButton.X:               return "JoyButtonX";
                case ControllerButton.Y:               return "JoyButtonY";
                case ControllerButton.LeftBumper:      return "JoyLBumper";
                case ControllerButton.RightBumper:     return "JoyRBumper";
                case ControllerButton.LeftTrigger:     return "JoyLTrigger";
                case ControllerButton.RightTrigger:    return "JoyRTrigger";
                case ControllerButton.LeftStickPress:  return "JoyLStick";
                case ControllerButton.RightStickPress: return "JoyRStick";
                case ControllerButton.DPadUp:          return "JoyDPadUp";
                case ControllerButton.DPadDown:        return "JoyDPadDown";
                case ControllerButton.DPadLeft:        return "JoyDPadLeft";
                case ControllerButton.DPadRight:       return "JoyDPadRight";
                case ControllerButton.Select:          return "JoyBack";
                default:                               return null;
            }
        }
    }

    // Press / hold with the gamepad active and, if required, the block button held.
    public bool Down() => Ready() && ZInput.GetButtonDown(ZInputName);
    /// <summary>
    /// Ready checks the name first, so ZInput is never asked about a null button.
    /// </summary>
    public bool Held() => Ready() && ZInput.GetButton(ZInputName);

    // Clears the button's press state for everyone else in the same frame, so another
    // handler can't react to it too.
    public void Consume()
    {
        string button = ZInputName;
        // Only a block-combined press is reset; a plain button press is left as it is.
        if (WithBlock.Value && button != null && ZInput.GetButtonDown(button))
            ZInput.ResetButtonStatus(button);
    }

    // Glyph text for the binding: the block button glyph, a " + " separator and the bound
    // button's glyph, or just the button's when no block button is needed. Empty for None.
    public string Glyphs()
    {
        string button = ZInputName;
        if (button == null)
            return "";
        return WithBlock.Value
            ? GamepadHints.Glyphs(" + ", "JoyAltKeys", button)
            : GamepadHints.Glyph(button);
    }

    /// <summary>
    /// "JoyAltKeys" is the block button whose glyph Glyphs puts in front of the bound button.
    /// </summary>
    private bool Ready() =>
        ZInputName != null
        && ZInput.IsGamepadActive()
        && (!WithBlock.Value || ZInput.GetButton("JoyAltKeys"));
}
