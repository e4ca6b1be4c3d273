namespace PelleTo;

/// <summary>
/// A controller button added to an action that already exists on keyboard/mouse. The keyboard
/// binding stays untouched; this only adds to it.
/// </summary>
internal sealed class ControllerBinding
{
    public readonly BepInEx.Configuration.ConfigEntry<ControllerButton> Button;
    public readonly BepInEx.Configuration.ConfigEntry<bool> WithBlock;

    ControllerBinding(BepInEx.Configuration.ConfigEntry<ControllerButton> button,
        BepInEx.Configuration.ConfigEntry<bool> withBlock)
    {
        Button = button;
        WithBlock = withBlock;
    }

    /// <summary>
    /// Defaults come from the caller. The config text spells out which action the button triggers
    /// and that it may do something else as well.
    /// </summary>
    public static ControllerBinding Bind(BepInEx.Configuration.ConfigFile config, string section,
        string name, string does, ControllerButton button, bool withBlock)
    {
        // The config keys are the caller's name plus "Controller" and "ControllerWithBlock", so
        // renaming a binding's name orphans the values players already saved.
        var buttonEntry = config.Bind(section, name + "Controller", button,
            $"Controller button that {does}. HideWeapon, SecondaryAttack and Run are Valheim's own "
            + "actions and follow the controller layout chosen in the game's settings; the others are "
            + "fixed buttons, which may also do something else in the game. None: no controller button.");
        var withBlockEntry = config.Bind(section, name + "ControllerWithBlock", withBlock,
            "Whether the block button has to be held together with the controller button above "
            + "(the button Valheim uses for its own controller combinations).");
        return new ControllerBinding(buttonEntry, withBlockEntry);
    }

    /// <summary>ZInput name of the bound button. Null means the binding is switched off.</summary>
    public string ZInputName
    {
        get
        {
            // Any value not listed, including None, maps to null, which Ready, Consume and Glyphs
            // all treat as "no binding".
            return Button.Value switch
            {
                ControllerButton.HideWeapon       => "JoyHide",            // the button "Hide weapon" uses
                ControllerButton.SecondaryAttack  => "JoySecondaryAttack", // the button "Secondary attack" uses
                ControllerButton.Run              => "JoyRun",
                ControllerButton.A                => "JoyButtonA",
                ControllerButton.B                => "JoyButtonB",
                ControllerButton.X                => "JoyButtonX",
                ControllerButton.Y                => "JoyButtonY",
                ControllerButton.LeftBumper       => "JoyLBumper",
                ControllerButton.RightBumper      => "JoyRBumper",
                ControllerButton.LeftTrigger      => "JoyLTrigger",
                ControllerButton.RightTrigger     => "JoyRTrigger",
                ControllerButton.LeftStickPress   => "JoyLStick",
                ControllerButton.RightStickPress  => "JoyRStick",
                ControllerButton.DPadUp           => "JoyDPadUp",
                ControllerButton.DPadDown         => "JoyDPadDown",
                ControllerButton.DPadLeft         => "JoyDPadLeft",
                ControllerButton.DPadRight        => "JoyDPadRight",
                ControllerButton.Select           => "JoyBack",
                _                                 => null,
            };
        }
    }

    /// <summary>Pressed this frame.</summary>
    public bool Down() => Ready() && ZInput.GetButtonDown(ZInputName);

    /// <summary>Held right now.</summary>
    public bool Held() => Ready() && ZInput.GetButton(ZInputName);

    /// <summary>
    /// Hides the pressed frame from Valheim's own handling of the shared button (e.g. "Hide weapon")
    /// when the binding is used together with block.
    /// </summary>
    public void Consume()
    {
        var name = ZInputName;
        // Only resets on the frame the button went down and only for block combinations; a plain
        // binding keeps sharing the press with Valheim's own action.
        if (WithBlock.Value && name != null && ZInput.GetButtonDown(name))
            ZInput.ResetButtonStatus(name);
    }

    /// <summary>Button glyphs for prompts. Empty when nothing is bound.</summary>
    public string Glyphs()
    {
        var name = ZInputName;
        if (name == null) return string.Empty;
        // Block combinations show two glyphs, block first, joined by " + ".
        return WithBlock.Value
            ? GamepadHints.Glyphs(" + ", "JoyAltKeys", name)
            : GamepadHints.Glyph(name);
    }

    /// <summary>
    /// With WithBlock on, the button only counts while JoyAltKeys (block) is held as well; a None
    /// button or an inactive gamepad never fires, so keyboard play is unaffected.
    /// </summary>
    bool Ready() => ZInputName != null && ZInput.IsGamepadActive()
                                       && (!WithBlock.Value || ZInput.GetButton("JoyAltKeys"));
}
