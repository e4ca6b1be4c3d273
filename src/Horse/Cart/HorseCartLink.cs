/*
 * Holds each cart's local hitch state in one component per cart, registered in a static dictionary
 * on Awake and removed on destroy so HorseCart reaches it through Of. Tick runs on every peer and
 * treats the ZDO's on-horse flag as the shared truth: each peer links or re-finds the horse and
 * counts how long it has been missing. While the horse is present, SyncOwnerAndJoint moves both
 * objects to one owner and builds the joint there alone. Only the owner carries out queued
 * requests and unhitches, and Release undoes what Link and BuildJoint changed.
 */
using PelleTo.Core;
using UnityEngine;

namespace PelleTo.Horse.Cart
{
    // Runtime state of a cart hitched to a horse: the linked horse, the joint, the masses and the
    // ignored collisions between the two.
    internal class HorseCartLink : MonoBehaviour
    {
        /// <summary>
        /// While hitched, the cart's bodies get this mass and the horse this extra mass;
        /// RestoreMasses puts both back.
        /// </summary>
        private const float CartMassHitched = 150f;      // kg
        private const float HorseExtraMassHitched = 400f; // kg
        private const float RollLimit = 25f, PitchLimit = 35f, YawLimit = 70f;

        private Vagon _cart;
        private float _missingSeconds;
        private Collider[] _ignoredCartColliders, _ignoredHorseColliders;
        private float[] _cartMassesBefore;
        /// <summary>
        /// The horse that received extra mass, kept apart so it can be cleared even after Horse is
        /// set to null.
        /// </summary>
        private Character _extraMassHorse;

        internal Character Horse { get; private set; }

        // Player.UseLocalAlternativeAction on a hitched cart. The request is only remembered and
        // carried out on the owner's next tick.
        internal Humanoid PendingAltRequester;

        private static readonly System.Collections.Generic.Dictionary<Vagon, HorseCartLink> s_byCart =
            new System.Collections.Generic.Dictionary<Vagon, HorseCartLink>();

        internal static HorseCartLink Of(Vagon cart) => s_byCart.TryGetValue(cart, out HorseCartLink l) ? l : null;

        private void Awake()
        {
            _cart = GetComponent<Vagon>();
            s_byCart[_cart] = this;
        }

        internal void Link(Character horse)
        {
            Horse = horse;
            _missingSeconds = 0f;
            if (horse != null)
            {
                // Run speed is capped to a jog while linked; Release reads the normal value back
                // from the horse prefab.
                horse.m_runSpeed = CartRules.HitchedRunSpeed;
                IgnoreCollisions(horse);
            }
        }

        private void OnDestroy()
        {
            Release();
            s_byCart.Remove(_cart);
        }

        // Runs every tick on every peer; returns whether the cart is on a horse.
        internal bool Tick(float dt)
        {
            ZNetView view = _cart.m_nview;
            ZDO zdo = view.GetZDO();

            // Queued requests run before the flag is read, so a hitch or unhitch issued here takes
            // effect this same tick; non-owners leave the request waiting.
            if (PendingAltRequester != null && view.IsOwner()) HandleAltRequest(zdo);

            if (!zdo.GetBool(HorseCart.OnHorseKey, false))
            {
                // A peer still linked after the flag was cleared elsewhere releases here.
                if (Horse != null) Release();
                return false;
            }

            if (Horse == null)
            {
                Character found = HorseCart.FindLinkedHorse(_cart);
                if (found != null) Link(found);
            }
            else if (!CartRules.KeepLink(
                _cart.m_attachJoin != null,
                Vector3.Distance(HorseCart.HitchPoint(_cart, Horse), _cart.m_attachPoint.position)))
            {
                // Without a local joint the link survives only while the hitch point is within 4
                // units of the attach point; at 5 it is released, and relinking then needs the
                // horse within 2.
                Release();
            }

            // Time counts only while the shaft area is loaded; at dt 0.02 it takes 500 loaded
            // ticks to reach the 10-second grace before the owner unhitches.
            _missingSeconds = CartRules.AdvanceMissing(
                _missingSeconds, Horse != null, HorseCart.ShaftAreaLoaded(_cart), dt);

            if (Horse != null) SyncOwnerAndJoint(zdo);
            else if (_cart.m_attachJoin != null) DropJointLocal();

            if (view.IsOwner()) CheckUnhitch();
            return true;
        }

        internal void Release()
        {
            if (_cart != null && _cart.m_attachJoin != null) DropJointLocal();
            RestoreMasses();
            RestoreCollisions();
            if (Horse != null && HorseCreature.Prefab != null)
                Horse.m_runSpeed = HorseCreature.Prefab.GetComponent<Character>().m_runSpeed;
            Horse = null;
            _missingSeconds = 0f;
        }

        // Without this the two rigidbodies fight over the shared point.
        private void IgnoreCollisions(Character horse)
        {
            RestoreCollisions();
            _ignoredCartColliders = _cart.GetComponentsInChildren<Collider>();
            _ignoredHorseColliders = horse.GetComponentsInChildren<Collider>();
            SetIgnored(true);
        }

        private void RestoreCollisions()
        {
            SetIgnored(false);
            _ignoredCartColliders = null;
            _ignoredHorseColliders = null;
        }

        private void SetIgnored(bool ignore)
        {
            if (_ignoredCartColliders == null || _ignoredHorseColliders == null) return;
            foreach (Collider a in _ignoredCartColliders)
                foreach (Collider b in _ignoredHorseColliders)
                    if (a != null && b != null) Physics.IgnoreCollision(a, b, ignore);
        }

        private void ApplyMasses()
        {
            // Masses are captured before SetMass overwrites them so each body gets its own value
            // back by index.
            _cartMassesBefore = new float[_cart.m_bodies.Length];
            for (int i = 0; i < _cart.m_bodies.Length; i++) _cartMassesBefore[i] = _cart.m_bodies[i].mass;
            _cart.SetMass(CartMassHitched);
            _extraMassHorse = Horse;
            Horse.SetExtraMass(HorseExtraMassHitched);
        }

        private void RestoreMasses()
        {
            if (_cartMassesBefore != null && _cart != null)
                for (int i = 0; i < _cart.m_bodies.Length && i < _cartMassesBefore.Length; i++)
                    if (_cart.m_bodies[i] != null) _cart.m_bodies[i].mass = _cartMassesBefore[i];
            _cartMassesBefore = null;
            if (_extraMassHorse != null) _extraMassHorse.SetExtraMass(0f);
            _extraMassHorse = null;
        }

        private void HandleAltRequest(ZDO zdo)
        {
            Humanoid who = PendingAltRequester;
            // Cleared first so the request is handled once; on a hitched cart it acts as a toggle
            // and unhitches.
            PendingAltRequester = null;
            if (zdo.GetBool(HorseCart.OnHorseKey, false)) { HorseCart.Unhitch(_cart); return; }
            // Otherwise the nearest horse is hitched if every check passes, and only the requester
            // gets the incorrect-position message.
            Character horse = HorseCart.FindHitchableHorse(_cart, out _);
            if (horse != null) HorseCart.Hitch(_cart, horse);
            else if (who != null) who.Message(MessageHud.MessageType.Center, "$msg_cart_incorrectposition");
        }

        // Brings cart and horse under one owner, and keeps the joint only where that owner is local.
        private void SyncOwnerAndJoint(ZDO zdo)
        {
            ZDO horseZdo = Horse.m_nview.GetZDO();
            if (horseZdo == null) return;
            long local = ZDOMan.GetSessionID();
            long cartOwner = zdo.GetOwner();
            long horseOwner = horseZdo.GetOwner();

            // Who holds both objects is worked out only when two different owners exist, the only
            // case ResolveOwner uses it.
            bool cartOwnerHolds = false, horseOwnerHolds = false;
            if (cartOwner != 0L && horseOwner != 0L && cartOwner != horseOwner)
            {
                Vector3 a = _cart.transform.position, b = Horse.transform.position;
                cartOwnerHolds = HorseCart.OwnerHolds(cartOwner, a, b);
                horseOwnerHolds = HorseCart.OwnerHolds(horseOwner, a, b);
            }

            // Example: horse not ridden, cart owner A holds both positions, this peer is horse
            // owner B: B gets GiveHorseToCartOwner and hands the horse to A, while A gets None.
            switch (CartRules.ResolveOwner(local, cartOwner, horseOwner,
                horseRidden: HorseCart.IsRidden(Horse),
                cartOwnerHolds, horseOwnerHolds))
            {
                case CartRules.OwnerAction.GiveCartToHorseOwner:
                    zdo.SetOwner(horseZdo.GetOwner()); break;
                case CartRules.OwnerAction.GiveHorseToCartOwner:
                    horseZdo.SetOwner(zdo.GetOwner()); break;
            }

            // Owners are read again after a possible SetOwner, so a peer that just gave its object
            // away drops its joint at once; the joint exists only where both ZDOs are owned
            // locally.
            bool want = CartRules.ShouldHaveJoint(local, zdo.GetOwner(), horseZdo.GetOwner());
            if (want && _cart.m_attachJoin == null) BuildJoint();
            else if (!want && _cart.m_attachJoin != null) DropJointLocal();
        }

        // Owner only: one peer decides, and ZDO carries the verdict to the rest.
        private void CheckUnhitch()
        {
            switch (CartRules.CheckWhileHitched(
                horseFound: Horse != null,
                horseSwimming: Horse != null && Horse.IsSwimming(),
                HorseCart.LegsDown(_cart),
                _missingSeconds))
            {
                case CartRules.UnhitchReason.Swimming:
                    HorseCart.Unhitch(_cart, "$pelleto_cart_unhitched_water"); break;
                case CartRules.UnhitchReason.LegsDown:
                case CartRules.UnhitchReason.MissingHorse:
                    HorseCart.Unhitch(_cart); break;
            }
        }

        private void BuildJoint()
        {
            ConfigurableJoint joint = _cart.gameObject.AddComponent<ConfigurableJoint>();
            // The anchor is the attach point in the cart's space and the connected anchor is
            // m_attachOffset in the horse's body space, the point HorseCart.HitchPoint measures.
            joint.autoConfigureConnectedAnchor = false;
            joint.anchor = _cart.m_attachPoint.localPosition;
            joint.connectedAnchor = _cart.m_attachOffset;
            joint.breakForce = Mathf.Infinity;
            joint.breakTorque = Mathf.Infinity;

            joint.xMotion = ConfigurableJointMotion.Locked;
            joint.yMotion = ConfigurableJointMotion.Locked;
            joint.zMotion = ConfigurableJointMotion.Locked;
            joint.angularXMotion = ConfigurableJointMotion.Limited;
            joint.angularYMotion = ConfigurableJointMotion.Limited;
            joint.angularZMotion = ConfigurableJointMotion.Limited;
            joint.lowAngularXLimit = new SoftJointLimit { limit = -PitchLimit };
            joint.highAngularXLimit = new SoftJointLimit { limit = PitchLimit };
            joint.angularYLimit = new SoftJointLimit { limit = YawLimit };
            joint.angularZLimit = new SoftJointLimit { limit = RollLimit };

            // The joint takes its rest pose from the rotation at the moment the body is connected,
            // so the cart is turned into line with the horse for that moment and then turned back.
            Quaternion restore = _cart.transform.rotation;
            _cart.transform.rotation = RestRotation();
            Physics.SyncTransforms();
            joint.connectedBody = Horse.m_body;
            _cart.transform.rotation = restore;
            Physics.SyncTransforms();

            // Filling the game's attachment fields makes m_attachJoin non-null, which KeepLink and
            // the joint checks here read.
            _cart.m_attachJoin = joint;
            _cart.m_attachedObject = Horse.gameObject;
            ApplyMasses();
        }

        private Quaternion RestRotation()
        {
            // Both directions are flattened; the result turns the cart so its attach direction
            // points along the horse's forward, e.g. with the attach point straight ahead, local
            // is +z and the cart faces where the horse faces.
            Vector3 local = _cart.transform.InverseTransformPoint(_cart.m_attachPoint.position);
            local.y = 0f;
            Vector3 forward = Horse.transform.forward;
            forward.y = 0f;
            // If either vector is shorter than 0.01 units, only the horse's yaw is used.
            if (local.sqrMagnitude < 0.0001f || forward.sqrMagnitude < 0.0001f)
                return Quaternion.Euler(0f, Horse.transform.eulerAngles.y, 0f);
            return Quaternion.LookRotation(forward) * Quaternion.Inverse(Quaternion.LookRotation(local));
        }

        private void DropJointLocal()
        {
            // Local only: the ZDO flag is untouched, so the link itself remains and other peers'
            // joints are unaffected.
            Destroy(_cart.m_attachJoin);
            _cart.m_attachJoin = null;
            _cart.m_attachedObject = null;
            RestoreMasses();
        }
    }
}
