/*
 * Covers the hitch link between a cart and a saddled horse in the shared test scene. A cart is
 * hitched by interacting with it and running one frame. While hitched, mass moves from the cart to
 * the horse, the horse's run speed and stamina use change, and its idle wander stops. The link is
 * broken by unhitching, death, dropping the saddle, swimming, or the horse being gone for a while.
 * Further tests cover denied ownership and setup once the item database is ready. Each test uses
 * its own x position so that objects left behind by other tests stay far away.
 */
using System.Linq;
using PelleTo.Horse;
using PelleTo.Horse.Cart;
using UnityEngine;
using Xunit;

namespace PelleTo.Tests
{
    [Collection("World")]
    public class HitchTests
    {
        public HitchTests(World world) { }

        /// <summary>
        /// This is the point 0.8 up and 1 back in the horse's local frame. A cart placed there
        /// counts as in reach of the horse.
        /// </summary>
        private static Vector3 Rear(Character horse) => horse.transform.TransformPoint(new Vector3(0f, 0.8f, -1f));

        /// <summary>
        /// This helper hitches through the same path as a player would: an alternate-use interact,
        /// then one frame. It fails the calling test at once if the hitch did not take.
        /// </summary>
        private static Vagon Hitched(Character horse)
        {
            Vagon cart = World.Cart(Rear(horse));
            cart.Interact(World.Player, false, true);
            Frame.Run();
            Assert.True(HorseCart.IsOnHorse(cart));
            return cart;
        }

        [Fact]
        public void AltUseHitchesAndUnhitchesAndTheLinkCarriesMassStaminaAndUse()
        {
            Character horse = World.Horse(new Vector3(5000f, 0f, 0f));
            Vagon cart = Hitched(horse);
            Assert.Same(horse.m_body, cart.m_attachJoin.connectedBody);
            // While hitched, the cart's bodies weigh 150 in total and the horse carries 400 extra.
            // After unhitching, the bodies are back to 20 and the extra mass is 0.
            Assert.Equal(150f, cart.m_bodies.Sum(b => b.mass));
            Assert.Equal(400f, horse.m_extraMass);
            Assert.Equal(PelleTo.Core.CartRules.HitchedRunSpeed, horse.m_runSpeed);

            Sadle sadle = horse.GetComponentInChildren<Sadle>();
            sadle.m_speed = Sadle.Speed.Run;
            float before = sadle.m_stamina;
            sadle.UseStamina(2f);
            // At run speed a hitched horse is charged 3 stamina when asked for 2.
            Assert.Equal(3f, before - sadle.m_stamina);

            var ai = horse.GetComponent<MonsterAI>();
            ai.IdleMovement(0.02f);
            // A hitched horse's idle movement gives no direction, so it does not wander off with
            // the cart.
            Assert.Equal(Vector3.zero, ai.m_moveDir);

            // The cart reads as in use only after the saddle's user is set to this session and the
            // player stands at the saddle. The user is cleared again before the unhitch below.
            Assert.False(cart.InUse());
            sadle.m_nview.GetZDO().Set(ZDOVars.s_user, ZDOMan.GetSessionID());
            World.Player.transform.position = sadle.transform.position;
            Assert.True(cart.InUse());
            sadle.m_nview.GetZDO().Set(ZDOVars.s_user, 0L);

            cart.Interact(World.Player, false, true);
            Frame.Run();
            Assert.False(HorseCart.IsOnHorse(cart));
            Assert.Null(cart.m_attachJoin);
            Assert.Equal(0f, horse.m_extraMass);
            Assert.Equal(20f, cart.m_bodies.Sum(b => b.mass));
        }

        [Fact]
        public void NoSaddleOrNoHorseInRangeLeavesTheCartUnhitched()
        {
            Character horse = World.Horse(new Vector3(5100f, 0f, 0f), saddled: false);
            Vagon cart = World.Cart(Rear(horse));
            cart.Interact(World.Player, false, true);
            Frame.Run();
            Assert.False(HorseCart.IsOnHorse(cart));

            // This cart is 100 units from the unsaddled horse at x 5100, with no horse near it.
            Vagon far = World.Cart(new Vector3(5200f, 0.8f, 0f));
            far.Interact(World.Player, false, true);
            Frame.Run();
            Assert.False(HorseCart.IsOnHorse(far));
        }

        [Fact]
        public void DeathSaddleDropWaterAndMissingHorseUnhitch()
        {
            Character dying = World.Horse(new Vector3(5300f, 0f, 0f));
            Vagon cart1 = Hitched(dying);
            // Death and a dropped saddle unhitch at once, with no frame run in between.
            dying.OnDeath();
            Assert.False(HorseCart.IsOnHorse(cart1));

            Character unsaddled = World.Horse(new Vector3(5400f, 0f, 0f));
            Vagon cart2 = Hitched(unsaddled);
            unsaddled.GetComponent<Tameable>().DropSaddle(unsaddled.transform.position);
            Assert.False(HorseCart.IsOnHorse(cart2));

            Character swimmer = World.Horse(new Vector3(5500f, 0f, 0f));
            Vagon cart3 = Hitched(swimmer);
            World.Player.transform.position = cart3.transform.position;
            swimmer.m_swimming = true;
            Frame.Run();
            Assert.False(HorseCart.IsOnHorse(cart3));
            // Water unhitches on the next frame, and the player is expected to get the water
            // message.
            Assert.Equal("$pelleto_cart_unhitched_water", World.Player.m_messages.Last());

            Character gone = World.Horse(new Vector3(5600f, 0f, 0f));
            Vagon cart4 = Hitched(gone);
            // The reference position is moved to the cart for this case and put back to zero at
            // the end, so later tests see the default.
            ZNet.instance.m_referencePosition = cart4.transform.position;
            Object.Destroy(gone.gameObject);
            // Destroy only takes effect at the end of the first frame. The loop stops early if the
            // cart unhitches, so the assert after it shows the cart stays hitched through nine
            // one-second frames. It then unhitches within two more, between 9 and 11 seconds after
            // the horse is gone.
            for (int i = 0; i < 9 && HorseCart.IsOnHorse(cart4); i++) Frame.Run(1f);
            Assert.True(HorseCart.IsOnHorse(cart4));
            Frame.Run(1f);
            Frame.Run(1f);
            Assert.False(HorseCart.IsOnHorse(cart4));
            ZNet.instance.m_referencePosition = Vector3.zero;
        }

        [Fact]
        public void DeniedOwnershipTellsTheRequester()
        {
            Character horse = World.Horse(new Vector3(5700f, 0f, 0f));
            Vagon cart = World.Cart(Rear(horse));
            // Peer 9 owns the cart, so the interact can only ask that peer for ownership, as the
            // sent routed RPC shows.
            cart.m_nview.GetZDO().SetOwner(9L);
            cart.Interact(World.Player, false, true);
            Assert.Contains((9L, cart.m_nview.GetZDO(), "RPC_RequestOwn"), ZRoutedRpc.s_sent);

            // This plays peer 9's refusal back to the cart.
            cart.m_nview.Receive(9L, "RPC_RequestDenied");
            Assert.Equal("$tool_cart is in use by someone else", World.Player.m_messages.Last());
        }

        [Fact]
        public void ItemDatabaseReadyAppliesCreatureShaderAndResolvesPlaceholders()
        {
            var lox = new Material(Shader.Find("Custom/Creature")) { name = "lox" };
            var leather = new Material(Shader.Find("Custom/Creature")) { name = "SaddleLox_mat" };
            var vfx = new GameObject("vfx_lox_death");
            var db = new GameObject("ObjectDB");
            // ObjectDB is added while its object is inactive and only woken by SetActive(true).
            // This way its Awake sees the vfx item already in m_items.
            db.SetActive(false);
            db.AddComponent<ObjectDB>().m_items.Add(vfx);
            db.SetActive(true);

            // The saddle is expected to pick up the material named "SaddleLox_mat". The horse's
            // death effect is expected to resolve to the item named "vfx_lox_death", and the coat
            // variants to use the shader of the creature materials made above.
            GameObject saddle = ObjectDB.instance.GetItemPrefab("SaddlePelleTo");
            Assert.Same(leather, saddle.GetComponent<Renderer>().sharedMaterial);
            Assert.Contains(HorseCreature.Prefab.GetComponent<Character>().m_deathEffects.m_effectPrefabs, e => e.m_prefab == vfx);
            Assert.Same(lox.shader, HorseCoatVariants.AllMaterials.First().shader);
        }
    }
}
