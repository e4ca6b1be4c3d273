namespace PelleTo.Core
{
    // Decisions behind a horse hitching a cart, kept free of the game so they can be
    // unit-tested. Everything that touches the world lives under src/Horse/Cart/.
    public static class CartRules
    {
        // m_runSpeed of the horse while hitched: roughly a jog.
        public const float HitchedRunSpeed = 8f;

        public const float HitchedGallopStaminaFactor = 1.5f;

        public const float MaxHitchDistance = 2f;
        public const float MinUprightY = 0.1f;      // a tipped cart can't be hitched
        public const float MissingHorseGraceSeconds = 10f;
        public const float MaxLinkDistance = 4f;

        public enum OwnerAction { None, GiveCartToHorseOwner, GiveHorseToCartOwner }

        // Which owner hands its object to the other, so that cart and horse end up on one peer.
        // A ridden horse keeps its owner; otherwise the owner that holds both in its active area keeps them.
        public static OwnerAction ResolveOwner(
            long local, long cartOwner, long horseOwner, bool horseRidden, bool cartOwnerHolds, bool horseOwnerHolds)
        {
            // Nothing changes while either owner is unknown or both already match.
            if (cartOwner == 0L || horseOwner == 0L || cartOwner == horseOwner) return OwnerAction.None;
            bool cartWins;
            // A ridden horse stays with its owner. The cart owner's claim is tested before the
            // horse owner's, so it wins when both hold the area.
            if (horseRidden) cartWins = true;
            else if (cartOwnerHolds) cartWins = false;
            else if (horseOwnerHolds) cartWins = true;
            else return OwnerAction.None;
            // Only the peer that owns the losing object acts, so a single peer writes the new
            // owner.
            return cartWins
                ? (local == cartOwner ? OwnerAction.GiveCartToHorseOwner : OwnerAction.None)
                : (local == horseOwner ? OwnerAction.GiveHorseToCartOwner : OwnerAction.None);
        }

        public static float AdvanceMissing(float missingSeconds, bool horseFound, bool areaLoaded, float dt) =>
            horseFound ? 0f : areaLoaded ? missingSeconds + dt : missingSeconds;

        public static bool KeepLink(bool hasJoint, float distance) => hasJoint || distance <= MaxLinkDistance;

        public static bool ShouldHaveJoint(long local, long cartOwner, long horseOwner) =>
            local != 0L && cartOwner == local && horseOwner == local;

        // On a horse the chest also counts as in use while the horse is ridden.
        public static bool InUse(bool onHorse, bool containerInUse, bool horseRidden, bool vanillaInUse) =>
            onHorse ? containerInUse || horseRidden : vanillaInUse;

        public enum HitchBlock { None, SiegeMachine, LegsDown, Tipped, NotTamed, NoSaddle, Ridden, HorseBusy, TooFar }

        public struct HitchCandidate
        {
            public bool IsSiegeMachine, LegsDown, Tamed, Saddled, Ridden, HorseBusy;
            public float CartUpY, Distance;
        }

        public static HitchBlock CheckHitch(HitchCandidate c)
        {
            // The order of the checks decides which block is reported when several apply.
            if (c.IsSiegeMachine) return HitchBlock.SiegeMachine;
            if (c.LegsDown) return HitchBlock.LegsDown;
            // An up.y below 0.1 means the cart leans more than about 84 degrees.
            if (c.CartUpY < MinUprightY) return HitchBlock.Tipped;
            if (!c.Tamed) return HitchBlock.NotTamed;
            if (!c.Saddled) return HitchBlock.NoSaddle;
            if (c.Ridden) return HitchBlock.Ridden;
            if (c.HorseBusy) return HitchBlock.HorseBusy;
            if (c.Distance > MaxHitchDistance) return HitchBlock.TooFar;
            return HitchBlock.None;
        }

        public enum UnhitchReason { None, Swimming, LegsDown, MissingHorse }

        // `missingSeconds` is how long the horse has been missing while the shaft area was loaded.
        public static UnhitchReason CheckWhileHitched(
            bool horseFound, bool horseSwimming, bool legsDown, float missingSeconds)
        {
            // A missing horse is judged before swimming or legs, which both need a horse.
            if (!horseFound) return missingSeconds >= MissingHorseGraceSeconds
                ? UnhitchReason.MissingHorse : UnhitchReason.None;
            if (horseSwimming) return UnhitchReason.Swimming;
            if (legsDown) return UnhitchReason.LegsDown;
            return UnhitchReason.None;
        }

        public enum HoverLine { None, Hitch, Unhitch }

        // Which hitch line the cart's hover text shows, if any.
        public static HoverLine ChooseHover(
            bool isSiegeMachine, bool onHorse, bool horseRidden, bool hitchableHorseNearby)
        {
            if (isSiegeMachine) return HoverLine.None;
            // While the horse is ridden the cart offers no unhitch line.
            if (onHorse) return horseRidden ? HoverLine.None : HoverLine.Unhitch;
            return hitchableHorseNearby ? HoverLine.Hitch : HoverLine.None;
        }
    }
}
