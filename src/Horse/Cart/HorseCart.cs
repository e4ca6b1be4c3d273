/*
 * Answers the horse-side questions of hitching: which nearby character is a hitchable horse,
 * whether it is ridden, where its rear and harness points lie, and which cart a horse already
 * pulls. FindHitchableHorse and FindLinkedHorse gather facts about the nearest living horse and
 * pass them to CartRules. Hitch and Unhitch write the cart's ZDO flags and then link or release
 * its HorseCartLink, whose per-tick logic calls back into these helpers. Sadle lookups are cached
 * per horse in a shared static dictionary.
 */
using PelleTo.Core;
using UnityEngine;

namespace PelleTo.Horse.Cart
{
    // The horse side of a hitched cart: linking, the rider check, and the chest state. Synchronized
    // through ZDO fields only.
    internal static class HorseCart
    {
        internal const string HorsePrefabName = "PelleTo";
        private const float MessageRange = 20f;

        // Stored on the cart, not the horse.
        internal static readonly int OnHorseKey = "PelleTo_CartOnHorse".GetStableHashCode();

        // Where the shaft eyes sit behind the rump, in the horse's own space.
        internal static readonly Vector3 RearLocal = new Vector3(0f, 0.8f, -1f);

        internal static bool IsHorse(Character c) =>
            c != null && Utils.GetPrefabName(c.gameObject) == HorsePrefabName;

        internal static bool IsRidden(Character horse)
        {
            // A missing or invalid view counts as not ridden.
            if (horse == null || horse.m_nview == null || !horse.m_nview.IsValid()) return false;
            long user = horse.m_nview.GetZDO().GetLong(ZDOVars.s_user, 0L);
            if (user == 0L) return false;
            // A user set in the ZDO is not enough: that user's player must also be found among
            // loaded players and stand closer to the Sadle than its m_maxUseRange, and a horse
            // without a Sadle is never ridden.
            Sadle sadle = SadleOf(horse);
            return sadle != null &&
                TryPlayerPosition(user, out Vector3 p) &&
                Vector3.Distance(p, sadle.transform.position) < sadle.m_maxUseRange;
        }

        private static readonly System.Collections.Generic.Dictionary<Character, Sadle> s_sadles =
            new System.Collections.Generic.Dictionary<Character, Sadle>();

        private static Sadle SadleOf(Character horse)
        {
            if (!s_sadles.TryGetValue(horse, out Sadle sadle))
            {
                // Past 64 cached horses the whole dictionary is dropped rather than single
                // entries, and later lookups refill it.
                if (s_sadles.Count > 64) s_sadles.Clear();
                // Inactive children are searched too, and a null result is cached as well, so a
                // horse without a Sadle is not searched again until the cache is cleared.
                s_sadles[horse] = sadle = horse.GetComponentInChildren<Sadle>(true);
            }
            return sadle;
        }

        internal static bool IsOnHorse(Vagon cart)
        {
            ZDO zdo = cart != null && cart.m_nview != null && cart.m_nview.IsValid() ? cart.m_nview.GetZDO() : null;
            return zdo != null && zdo.GetBool(OnHorseKey, false);
        }

        internal static bool IsSiegeMachine(Vagon cart) =>
            cart.GetComponentInChildren<SiegeMachine>() != null;

        internal static bool LegsDown(Vagon cart)
        {
            Catapult catapult = cart.GetComponent<Catapult>();
            return catapult != null && catapult.m_lockedLegs;
        }

        /// <summary>
        /// Example: a horse at the origin turned to face +x gives (-1, 0.8, 0), one unit behind it
        /// and 0.8 up.
        /// </summary>
        internal static Vector3 RearPoint(Character horse) => horse.transform.TransformPoint(RearLocal);

        /// <summary>
        /// Uses the same offset BuildJoint sets as the connected anchor, so its distance to the
        /// cart's attach point shows how far the shafts are from where the joint holds them.
        /// </summary>
        internal static Vector3 HitchPoint(Vagon cart, Character horse) =>
            horse.transform.TransformPoint(cart.m_attachOffset);

        internal static bool ContainerOpen(Vagon cart) =>
            cart.m_container != null &&
            cart.m_nview.IsValid() &&
            cart.m_nview.GetZDO().GetInt(ZDOVars.s_inUse, 0) == 1;

        internal static Vector3 HarnessPoint(Character horse)
        {
            Sadle sadle = SadleOf(horse);
            return sadle != null ? sadle.transform.position : horse.transform.position + Vector3.up;
        }

        internal static Character FindHitchableHorse(Vagon cart, out CartRules.HitchBlock block)
        {
            Character horse = NearestHorse(cart, out float distance);
            // With no horse, Distance stays at float.MaxValue and Tamed at false; CheckHitch tests
            // the cart first, so an upright ordinary cart then reports NotTamed rather than
            // TooFar.
            var candidate = new CartRules.HitchCandidate
            {
                IsSiegeMachine = IsSiegeMachine(cart),
                LegsDown = LegsDown(cart),
                CartUpY = cart.transform.up.y,
                Distance = horse != null ? distance : float.MaxValue
            };
            if (horse != null)
            {
                candidate.Tamed = horse.IsTamed();
                candidate.Saddled = HasSaddle(horse);
                candidate.Ridden = IsRidden(horse);
                // A horse pulling a different cart is busy; the same cart re-hitching to its own
                // horse is allowed.
                Vagon other = CartOf(horse);
                candidate.HorseBusy = other != null && other != cart;
            }
            block = CartRules.CheckHitch(candidate);
            return block == CartRules.HitchBlock.None ? horse : null;
        }

        // A cart left on a horse -- after a save restore, or while the horse is out of zone -- is re-linked
        // without the target-position check; the horse stands right there.
        internal static Character FindLinkedHorse(Vagon cart)
        {
            Character horse = NearestHorse(cart, out float distance);
            // Keeps the 2-unit reach of hitching but skips the ridden, siege machine, legs-down
            // and tipped checks, so a cart already on a horse relinks even while the horse is
            // ridden.
            if (horse == null || distance > CartRules.MaxHitchDistance || !horse.IsTamed() || !HasSaddle(horse)) return null;
            Vagon other = CartOf(horse);
            return other == null || other == cart ? horse : null;
        }

        internal static Vagon CartOf(Character horse)
        {
            if (horse == null) return null;
            // Linear scan over every cart through its HorseCartLink; the first cart whose link
            // names this horse is returned.
            foreach (Vagon v in Vagon.m_instances)
            {
                HorseCartLink link = v != null ? HorseCartLink.Of(v) : null;
                if (link != null && link.Horse == horse) return v;
            }
            return null;
        }

        internal static void Hitch(Vagon cart, Character horse)
        {
            // Any current attachment is dropped first; the horse joint is not built here but
            // later, in the HorseCartLink tick on a peer that owns both cart and horse.
            if (cart.m_attachJoin != null) cart.Detach();
            ZDO zdo = cart.m_nview.GetZDO();
            zdo.Set(ZDOVars.s_attachJointHash, true);
            zdo.Set(OnHorseKey, true);
            HorseCartLink.Of(cart)?.Link(horse);
        }

        // Owner only; every peer reacts through the ZDO change. `messageKey` goes to players in range.
        internal static void Unhitch(Vagon cart, string messageKey = null)
        {
            // The flag is cleared before the local release, so other peers drop their links and
            // joints on their next tick.
            cart.m_nview.GetZDO().Set(OnHorseKey, false);
            cart.Detach();
            HorseCartLink.Of(cart)?.Release();
            if (messageKey != null)
                Player.MessageAllInRange(cart.transform.position, MessageRange, MessageHud.MessageType.Center, messageKey);
        }

        private static Character NearestHorse(Vagon cart, out float distance)
        {
            Character best = null;
            distance = float.MaxValue;
            Vector3 attach = cart.m_attachPoint.position;
            // Distance runs from each horse's rear point to the cart's attach point; dead horses
            // are skipped, and the strict comparison keeps the first of two equally near horses.
            foreach (Character c in Character.GetAllCharacters())
            {
                if (!IsHorse(c) || c.IsDead()) continue;
                float d = Vector3.Distance(RearPoint(c), attach);
                if (d < distance) { distance = d; best = c; }
            }
            return best;
        }

        private static bool HasSaddle(Character horse)
        {
            Tameable tameable = horse.GetComponent<Tameable>();
            return tameable != null && tameable.HaveSaddle();
        }

        // Whether the area around the shafts lies in the local player's active area.
        internal static bool ShaftAreaLoaded(Vagon cart)
        {
            // Tests the corners of an 8-unit square around the attach point; e.g. (10, 0, 10)
            // checks (14, 0, 14), (6, 0, 14), (14, 0, 6) and (6, 0, 6) against the local reference
            // position's zone.
            Vector3 p = cart.m_attachPoint.position;
            const float m = 4f;
            Vector2s zone = ZoneSystem.GetZone(ZNet.instance.GetReferencePosition());
            return ZNetScene.InActiveArea(p + new Vector3(m, 0f, m), zone) &&
                ZNetScene.InActiveArea(p + new Vector3(-m, 0f, m), zone) &&
                ZNetScene.InActiveArea(p + new Vector3(m, 0f, -m), zone) &&
                ZNetScene.InActiveArea(p + new Vector3(-m, 0f, -m), zone);
        }

        // Whether the owner's own player stands where both positions lie in its active area.
        internal static bool OwnerHolds(long owner, Vector3 a, Vector3 b)
        {
            Vector3 p;
            // The local peer uses its reference position; any other owner needs a loaded player
            // with that session ID and otherwise counts as not holding.
            if (owner == ZDOMan.GetSessionID())
                p = ZNet.instance.GetReferencePosition();
            else if (!TryPlayerPosition(owner, out p))
                return false;
            Vector2s zone = ZoneSystem.GetZone(p);
            return ZNetScene.InActiveArea(a, zone) && ZNetScene.InActiveArea(b, zone);
        }

        private static bool TryPlayerPosition(long sessionId, out Vector3 position)
        {
            foreach (Player player in Player.GetAllPlayers())
            {
                // Players are matched by the user ID in their ZDOID; on failure the position is
                // zero and must be ignored.
                if (player == null || player.GetZDOID().UserID != sessionId) continue;
                position = player.transform.position;
                return true;
            }
            position = Vector3.zero;
            return false;
        }
    }
}
