namespace PelleTo
{
    // The controller buttons a ControllerBinding can be set to; ControllerBinding.ZInputName maps
    // each to the game's input name. None leaves the binding unbound.
    public enum ControllerButton
    {
        None,
        HideWeapon,
        SecondaryAttack,
        Run,
        A,
        B,
        X,
        Y,
        LeftBumper,
        RightBumper,
        LeftTrigger,
        RightTrigger,
        LeftStickPress,
        RightStickPress,
        DPadUp,
        DPadDown,
        DPadLeft,
        DPadRight,
        Select
    }
}
