/*
 * Checks the rule helpers as truth-table rows: cart ownership, hitch and unhitch checks, hover and
 * link rules, ground turn speed, version minimum, saddle variants and the controller binding.
 * CartRules is imported statically, so its helpers and MaxLinkDistance appear here without a
 * prefix. The last two tests change Plugin config and ZInput state. Their finally blocks restore
 * the LeftShift modifier, the HideWeapon button, block on and gamepad off, which HorseTests
 * depends on.
 */
using PelleTo.Core;
using PelleTo.Horse;
using UnityEngine;
using Xunit;
using static PelleTo.Core.CartRules;

namespace PelleTo.Tests
{
    [Collection("World")]
    public class RulesTests
    {
        public RulesTests(World world) { }

        [Fact]
        public void ResolveOwnerKeepsRiddenHorseOwnerAndLetsOnlyTheLosingPeerAct()
        {
            Assert.Equal(OwnerAction.None, ResolveOwner(1, 1, 1, false, true, true));
            Assert.Equal(OwnerAction.None, ResolveOwner(1, 0, 2, false, true, true));
            // The third and fourth rows differ only in the first argument: the same inputs give an
            // action for 1 and None for 2, so only one of the two peers acts.
            Assert.Equal(OwnerAction.GiveCartToHorseOwner, ResolveOwner(1, 1, 2, true, true, false));
            Assert.Equal(OwnerAction.None, ResolveOwner(2, 1, 2, true, true, false));
            Assert.Equal(OwnerAction.GiveHorseToCartOwner, ResolveOwner(2, 1, 2, false, true, true));
            Assert.Equal(OwnerAction.GiveCartToHorseOwner, ResolveOwner(1, 1, 2, false, false, true));
            Assert.Equal(OwnerAction.None, ResolveOwner(1, 1, 2, false, false, false));
        }

        [Fact]
        public void CheckHitchReportsTheFirstBlockInOrder()
        {
            var ok = new HitchCandidate { Tamed = true, Saddled = true, CartUpY = 1f, Distance = 1f };
            // Each case below starts from a passing candidate and breaks two fields. The result
            // shows which check is reported first: Tipped before untamed, NoSaddle before ridden,
            // SiegeMachine before legs down. A Distance of 2.5 is too far, while 1 passes.
            Assert.Equal(HitchBlock.None, CheckHitch(ok));
            var c = ok; c.CartUpY = 0.05f; c.Tamed = false;
            Assert.Equal(HitchBlock.Tipped, CheckHitch(c));
            c = ok; c.Saddled = false; c.Ridden = true;
            Assert.Equal(HitchBlock.NoSaddle, CheckHitch(c));
            c = ok; c.Distance = 2.5f;
            Assert.Equal(HitchBlock.TooFar, CheckHitch(c));
            c = ok; c.IsSiegeMachine = true; c.LegsDown = true;
            Assert.Equal(HitchBlock.SiegeMachine, CheckHitch(c));
        }

        [Fact]
        public void WhileHitchedMissingHorseWaitsItsGraceAndIsJudgedFirst()
        {
            // A missing horse is tolerated at 9.9 and reported at 10, so the grace limit lies
            // between them. Swimming and LegsDown come only from the rows where the first argument
            // is true.
            Assert.Equal(UnhitchReason.None, CheckWhileHitched(false, true, true, 9.9f));
            Assert.Equal(UnhitchReason.MissingHorse, CheckWhileHitched(false, false, false, 10f));
            Assert.Equal(UnhitchReason.Swimming, CheckWhileHitched(true, true, true, 0f));
            Assert.Equal(UnhitchReason.LegsDown, CheckWhileHitched(true, false, true, 0f));
            // From 5 with a step of 1: the first row resets to 0, the second leaves 5, and the
            // third adds the step to give 6.
            Assert.Equal(0f, AdvanceMissing(5f, true, true, 1f));
            Assert.Equal(5f, AdvanceMissing(5f, false, false, 1f));
            Assert.Equal(6f, AdvanceMissing(5f, false, true, 1f));
        }

        [Fact]
        public void HoverInUseJointAndLinkRules()
        {
            Assert.Equal(HoverLine.None, ChooseHover(true, false, false, true));
            Assert.Equal(HoverLine.None, ChooseHover(false, true, true, false));
            Assert.Equal(HoverLine.Unhitch, ChooseHover(false, true, false, false));
            Assert.Equal(HoverLine.Hitch, ChooseHover(false, false, false, true));
            Assert.True(InUse(true, false, true, false));
            Assert.True(InUse(false, false, false, true));
            Assert.False(ShouldHaveJoint(0, 0, 0));
            Assert.False(ShouldHaveJoint(1, 1, 2));
            // With the first argument true the link holds even at 100; without it, 0.1 past
            // MaxLinkDistance breaks it.
            Assert.True(KeepLink(true, 100f));
            Assert.False(KeepLink(false, MaxLinkDistance + 0.1f));
        }

        [Fact]
        public void GroundTurnSpeedIsFasterOnTheSpotAndPlainWhenMoving()
        {
            // At base 100, standing still doubles the speed to 200, speed 0.5 gives 150, and speed
            // 5 leaves it plain at 100.
            Assert.Equal(200f, TurnRules.GroundTurnSpeed(100f, 0f));
            Assert.Equal(150f, TurnRules.GroundTurnSpeed(100f, 0.5f));
            Assert.Equal(100f, TurnRules.GroundTurnSpeed(100f, 5f));
        }

        [Fact]
        public void SameMinorMinimumDropsThePatchNumber()
        {
            // The patch number becomes 0, so "1.1.7" gives "1.1.0", and a version with no dots
            // such as "2" comes back unchanged.
            Assert.Equal("1.1.0", M2Core.Config.ModVersion.SameMinorMinimum("1.1.7"));
            Assert.Equal("2", M2Core.Config.ModVersion.SameMinorMinimum("2"));
        }

        [Fact]
        public void SaddleVariantWrapsAndAnyIndexMapsOntoTheTable()
        {
            // The minimal Horse/Visual/part tree matches the paths ApplyVariant looks up.
            var root = new GameObject("Horse");
            var visual = new GameObject("Visual");
            visual.transform.SetParent(root.transform, false);
            var fur = new GameObject("Fur_Carpet_LOD0");
            fur.transform.SetParent(visual.transform, false);
            var pad = new GameObject("Pad_LOD0");
            pad.transform.SetParent(visual.transform, false);

            // Out-of-range indices still land on table entries: -1 hides both parts, and 6 shows
            // only the pad.
            HorseSaddleVariant.ApplyVariant(root.transform, -1);
            Assert.False(fur.activeSelf);
            Assert.False(pad.activeSelf);
            HorseSaddleVariant.ApplyVariant(root.transform, 6);
            Assert.False(fur.activeSelf);
            Assert.True(pad.activeSelf);

            var zdo = new ZDO(default, 0, 1L);
            // After variant 3 the next one is 0, so the cycle wraps, and a null ZDO reads as 0.
            HorseSaddleVariant.SetVariant(zdo, 3);
            Assert.Equal(0, HorseSaddleVariant.NextVariant(zdo));
            Assert.Equal(0, HorseSaddleVariant.GetVariant(null));
        }

        [Fact]
        public void CycleKeyWithoutModifierAndUnboundController()
        {
            Plugin.CycleSaddlePartsModifier.Value = KeyCode.None;
            Plugin.CycleSaddlePartsController.Button.Value = ControllerButton.None;
            ZInput.s_gamepadActive = true;
            try
            {
                // With no modifier, the prompt is just the key.
                Assert.Equal("Q", Plugin.FormatCycleSaddlePartsKey());
                Assert.Null(Plugin.CycleSaddlePartsController.ZInputName);
                Input.PressButton("JoyAltKeys");
                // With the button set to None, the binding has no input name and never reports
                // down, even while JoyAltKeys is held.
                Assert.False(Plugin.CycleSaddlePartsController.Down());
            }
            finally
            {
                Input.ReleaseButton("JoyAltKeys");
                ZInput.s_gamepadActive = false;
                Plugin.CycleSaddlePartsModifier.Value = KeyCode.LeftShift;
                Plugin.CycleSaddlePartsController.Button.Value = ControllerButton.HideWeapon;
            }
        }

        [Fact]
        public void ControllerWithoutBlockNeedsNoBlockButtonAndConsumeKeepsPlainPress()
        {
            ControllerBinding binding = Plugin.CycleSaddlePartsController;
            binding.WithBlock.Value = false;
            ZInput.s_gamepadActive = true;
            Input.PressButton("JoyHide");
            try
            {
                // Without block, JoyHide alone counts, and Consume leaves its button-down state in
                // place.
                Assert.True(binding.Down());
                binding.Consume();
                Assert.True(ZInput.GetButtonDown("JoyHide"));
                binding.WithBlock.Value = true;
                // With block on, JoyHide alone no longer counts; once JoyAltKeys is also held,
                // Consume clears JoyHide's button-down.
                Assert.False(binding.Down());
                Input.PressButton("JoyAltKeys");
                binding.Consume();
                Assert.False(ZInput.GetButtonDown("JoyHide"));
            }
            finally
            {
                Input.ReleaseButton("JoyHide");
                Input.ReleaseButton("JoyAltKeys");
                ZInput.s_gamepadActive = false;
                binding.WithBlock.Value = true;
            }
        }
    }
}
