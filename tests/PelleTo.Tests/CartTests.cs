/*
 * Tests the cart side of the horse mod in the shared "World" scene. They check English and German
 * translations, the hitch line in a cart's hover text, and that an alternate-use interact followed
 * by one frame hitches the cart and draws its rope to the saddle.
 */
using UnityEngine;
using Xunit;

namespace PelleTo.Tests
{
    [Collection("World")]
    public class CartTests
    {
        public CartTests(World world) { }

        [Fact]
        public void TranslationsLoadForEnglishAndTheSetLanguage()
        {
            Assert.Equal("Horse", Localization.instance.Localize("$pelleto"));
            Assert.Equal("Horse Saddle", Localization.instance.Localize("$item_saddlepelleto"));
            Assert.Equal("Hitch to horse", Localization.instance.Localize("$pelleto_cart_hitch"));
            // The language is set back to English in finally, because the scene and its
            // localization are shared with the other tests in the collection.
            try
            {
                Localization.instance.SetLanguage("German");
                Assert.Equal("Pferd", Localization.instance.Localize("$pelleto"));
                // Even with German set, this key is expected to give the English text.
                Assert.Equal("Hitch to horse", Localization.instance.Localize("$pelleto_cart_hitch"));
            }
            finally { Localization.instance.SetLanguage("English"); }
        }

        [Fact]
        public void HoverOnCartNearSaddledHorseShowsHitchLine()
        {
            var at = new Vector3(1000f, 0f, 0f);
            Character horse = World.Horse(at);
            Vagon cart = World.Cart(HorseRear(horse));
            Assert.Contains("Hitch to horse", cart.GetHoverText());
        }

        [Fact]
        public void HitchedCartDrawsRopeToHorse()
        {
            var at = new Vector3(2000f, 0f, 0f);
            Character horse = World.Horse(at);
            Vagon cart = World.Cart(HorseRear(horse));
            cart.Interact(World.Player, false, true);
            Frame.Run();
            Assert.Same(horse.gameObject, cart.m_attachedObject);
            Assert.True(cart.m_lineRenderer.enabled);
            Assert.Equal(horse.GetComponentInChildren<Sadle>(true).transform.position, cart.m_lineRenderer.GetPosition(1));
        }

        /// <summary>
        /// This is a point 0.8 up and 1 back in the horse's own frame. For a horse at (1000, 0, 0)
        /// with no rotation it gives (1000, 0.8, -1), just behind the horse.
        /// </summary>
        private static Vector3 HorseRear(Character horse) => horse.transform.TransformPoint(new Vector3(0f, 0.8f, -1f));
    }
}
