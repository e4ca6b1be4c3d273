namespace PelleTo.Shared
{
    // State shared by the attach start and stop patches: the camera's ship tilt as it was before
    // the local player got on a horse, restored when the player gets off.
    internal static class HorseRidingShared
    {
        // Set while the tilt is switched off by a horse attach and not yet restored.
        internal static bool s_tiltChanged;

        internal static bool s_originalCameraTilt;
    }
}
