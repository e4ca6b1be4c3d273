using System;

namespace PelleTo.Core
{
    // The turn speed of a ridden horse, kept free of the game so it can be unit-tested.
    public static class TurnRules
    {
        // Standing still, a horse turns on the spot this many times faster than its given speed.
        public const float OnSpotTurnFactor = 2f;

        // From this horizontal speed (m/s) on, the given turn speed applies unchanged.
        public const float OnSpotMaxSpeed = 1f;

        // Eases from the on-spot speed at a standstill to the given speed at OnSpotMaxSpeed.
        public static float GroundTurnSpeed(float turnSpeed, float horizontalSpeed)
        {
            float moving = Math.Clamp(horizontalSpeed / OnSpotMaxSpeed, 0f, 1f);
            return turnSpeed * (OnSpotTurnFactor + (1f - OnSpotTurnFactor) * moving);
        }
    }
}
