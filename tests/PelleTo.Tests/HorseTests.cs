/*
 * Drives the horse features through the shared World scene. It covers saddle-part cycling by
 * keyboard and controller, the hover prompt, and the coat carried onto the ragdoll. It also covers
 * reins and camera tilt while riding, run-chop damage and drops, and the riding changes to damage,
 * turning, speed and spawn distance. Each test spawns its horse at its own x (3000, 3100, … 3700),
 * which keeps it apart from horses that earlier tests left in the same scene. Tests that change
 * static input or config state put it back in a finally block, because the serial collection hands
 * that state to every later test.
 */
using System.Linq;
using PelleTo.Horse;
using UnityEngine;
using Xunit;

namespace PelleTo.Tests
{
    [Collection("World")]
    public class HorseTests
    {
        /// <summary>
        /// Asking for the World fixture puts this class on the shared scene; the instance itself is
        /// not kept.
        /// </summary>
        public HorseTests(World world) { }

        // A saddled horse with the local player beside it, looking at the saddle.
        private static Sadle Saddled(float x)
        {
            Character horse = World.Horse(new Vector3(x, 0f, 0f));
            // Passing true lets the search include inactive children, so the saddle is found
            // whatever its active state.
            Sadle sadle = horse.GetComponentInChildren<Sadle>(true);
            // The player stands one unit further along x than the horse, e.g. a horse at 3000 puts
            // the player at 3001.
            World.Player.transform.position = new Vector3(x + 1f, 0f, 0f);
            World.Player.m_hovering = sadle.gameObject;
            return sadle;
        }

        /// <summary>
        /// activeSelf reads the part's own flag under Visual; if the named part is missing, Find
        /// returns null and this throws.
        /// </summary>
        private static bool Shown(Character horse, string part) =>
            horse.transform.Find("Visual/" + part).gameObject.activeSelf;

        /// <summary>
        /// Code that reads the saddle's user field then sees the local session as the rider,
        /// without any attach.
        /// </summary>
        private static void Ride(Sadle sadle) =>
            sadle.m_nview.GetZDO().Set(ZDOVars.s_user, ZDOMan.GetSessionID());

        [Fact]
        public void KeyWithModifierCyclesSaddlePartsOnTheOwnersHorse()
        {
            Sadle sadle = Saddled(3000f);
            Input.Press(KeyCode.LeftShift);
            Input.Press(KeyCode.Q);
            // A single frame runs while Shift and Q are both held, so the update sees the modifier
            // and the key together.
            Frame.Run();
            Input.Release(KeyCode.LeftShift);
            Input.Release(KeyCode.Q);

            // From variant 0, one press gives 1, which shows Fur_Carpet_LOD0 and hides Pad_LOD0.
            Assert.Equal(1, HorseSaddleVariant.GetVariant(sadle.m_nview.GetZDO()));
            Assert.True(Shown(sadle.m_character, "Fur_Carpet_LOD0"));
            Assert.False(Shown(sadle.m_character, "Pad_LOD0"));
        }

        [Fact]
        public void ControllerButtonWithBlockSendsANonOwnersRequestToTheOwner()
        {
            Sadle sadle = Saddled(3100f);
            ZDO zdo = sadle.m_nview.GetZDO();
            // Peer 7 now owns the horse, so the local press cannot change the ZDO itself; it must
            // go to peer 7 as a routed RPC, and the variant stays 0.
            zdo.SetOwner(7L);
            ZInput.s_gamepadActive = true;
            // JoyAltKeys is held together with JoyHide, which is the controller binding with block
            // turned on.
            Input.PressButton("JoyAltKeys");
            Input.PressButton("JoyHide");
            // The finally block releases the buttons and turns the gamepad off even if the frame
            // throws, since both are static and later tests read them.
            try { Frame.Run(); }
            finally
            {
                Input.ReleaseButton("JoyAltKeys");
                Input.ReleaseButton("JoyHide");
                ZInput.s_gamepadActive = false;
            }

            // Each entry in s_sent holds the target peer, the ZDO and the RPC name.
            Assert.Contains((7L, zdo, "PelleTo_RequestCycleSaddleVariant"), ZRoutedRpc.s_sent);
            Assert.Equal(0, HorseSaddleVariant.GetVariant(zdo));
        }

        [Fact]
        public void SaddleHoverShowsKeyNamesOrControllerGlyphs()
        {
            Sadle sadle = Saddled(3200f);
            // With no gamepad, the prompt spells the keys out as Shift + Q in yellow bold.
            Assert.Contains("[<color=yellow><b>Shift + Q</b></color>] Toggle saddle parts", sadle.GetHoverText());

            // These map entries give each button a glyph for the Xbox_Series layout; with the
            // gamepad on, the prompt shows both sprites joined by " + ".
            ZInput.s_gamepadSpriteMap["JoyAltKeys"] = new() { { "Xbox_Series", "Btn_LB" } };
            ZInput.s_gamepadSpriteMap["JoyHide"] = new() { { "Xbox_Series", "Btn_Y" } };
            ZInput.s_gamepadActive = true;
            try
            {
                Assert.Contains("<sprite=\"Xbox_Series\" name=\"Btn_LB\"> + <sprite=\"Xbox_Series\" name=\"Btn_Y\">",
                    sadle.GetHoverText());
            }
            finally { ZInput.s_gamepadActive = false; }
        }

        [Fact]
        public void CoatIsKeptOnTheZdoAndTheRagdollTakesIt()
        {
            Character horse = World.Horse(new Vector3(3300f, 0f, 0f));
            // The coat index is already on the ZDO right after spawn, before anything else touches
            // the horse.
            int? coat = HorseCoatVariants.GetIndex(horse.m_nview.GetZDO());
            Assert.NotNull(coat);
            Material body = horse.transform.Find("Visual/Viking_Horse_LOD0").GetComponent<Renderer>().sharedMaterials[0];
            Assert.StartsWith("Viking_Body_", body.name);

            horse.OnDeath();
            // After OnDeath, the last Ragdoll found must carry the same coat index on its own ZDO
            // and the same material instance, which Assert.Same checks.
            Ragdoll ragdoll = Object.FindObjectsOfType<Ragdoll>().Last();
            Assert.Equal(coat, HorseCoatVariants.GetIndex(ragdoll.GetComponent<ZNetView>().GetZDO()));
            Assert.Same(body, ragdoll.transform.Find("Visual/Viking_Horse_LOD0").GetComponent<Renderer>().sharedMaterials[0]);
        }

        [Fact]
        public void RidingDrawsReinsAndTiltsCameraUntilTheRiderGetsOff()
        {
            Sadle sadle = Saddled(3400f);
            Player player = World.Player;
            player.AttachStart(sadle.transform, sadle.gameObject, false, false, false, "", Vector3.zero);
            // One frame after the attach gives the riding update a chance to build the reins.
            Frame.Run();

            Assert.False(GameCamera.instance.m_shipCameraTilt);
            LineRenderer line = player.GetComponentInChildren<LineRenderer>();
            // The reins have 31 points, and the first one sits on the horse's DEF-Bit_L bone.
            Assert.Equal(31, line.positionCount);
            Assert.Equal(sadle.m_character.transform.Find("Visual/DEF-Bit_L").position, line.GetPosition(0));

            player.AttachStop();
            // Unity destroys components at the end of the frame, so the reins component and its
            // LineRenderer only disappear after this call.
            Frame.EndOfFrame();
            Assert.True(GameCamera.instance.m_shipCameraTilt);
            Assert.Null(player.GetComponent<HorseReinsLine>());
            Assert.Null(player.GetComponentInChildren<LineRenderer>());
        }

        [Fact]
        public void RunChopDamageFollowsItsSettingAndWhetherTheHorseIsRidden()
        {
            Sadle sadle = Saddled(3500f);
            Character horse = sadle.m_character;
            var damage = horse.GetComponent<MovementDamage>();
            // The horse is set running, and Update is called directly instead of through a frame.
            horse.SetRun(true);

            damage.Update();
            // Running without a rider leaves the run-damage object off; after Ride it turns on.
            Assert.False(damage.m_runDamageObject.activeSelf);
            Ride(sadle);
            damage.Update();
            Assert.True(damage.m_runDamageObject.activeSelf);
            Plugin.EnableRunChopDamage.Value = false;
            try { damage.Update(); }
            finally { Plugin.EnableRunChopDamage.Value = true; }
            Assert.False(damage.m_runDamageObject.activeSelf);
        }

        [Fact]
        public void WhatAHorseDestroysDropsNothingWhileTheSettingIsOn()
        {
            Character horse = World.Horse(new Vector3(3600f, 0f, 0f));
            // Drops destroys a bush that drops one DeerHide, with the horse as the attacker, and
            // returns how many ItemDrop objects appeared: 0 while suppressed, 1 otherwise.
            int Drops(bool suppress)
            {
                Plugin.SuppressRunChopWood.Value = suppress;
                var bush = new GameObject("Bush");
                bush.AddComponent<Destructible>();
                bush.AddComponent<DropOnDestroyed>().m_dropWhenDestroyed.Add(ObjectDB.instance.GetItemPrefab("DeerHide"));
                int before = Object.FindObjectsOfType<ItemDrop>().Length;
                bush.GetComponent<Destructible>().Destroy(new HitData { m_attacker = horse });
                return Object.FindObjectsOfType<ItemDrop>().Length - before;
            }
            try
            {
                Assert.Equal(0, Drops(true));
                Assert.Equal(1, Drops(false));
            }
            finally { Plugin.SuppressRunChopWood.Value = true; }
        }

        [Fact]
        public void RidingBackstabOnSpotTurnStopControlAndSpawnDistance()
        {
            Sadle sadle = Saddled(3700f);
            Character horse = sadle.m_character;
            Ride(sadle);

            var hit = new HitData();
            horse.RPC_Damage(0L, hit);
            // On a ridden horse, RPC_Damage leaves the hit's backstab bonus at 1.
            Assert.Equal(1f, hit.m_backstabBonus);

            sadle.m_speed = Sadle.Speed.Turn;
            horse.UpdateRotation(100f, 0.02f);
            // Turning on the spot at base speed 100 gives 200, which matches GroundTurnSpeed(100,
            // 0) in the rules tests.
            Assert.Equal(200f, horse.m_lastTurnSpeed);

            sadle.m_speed = Sadle.Speed.Stop;
            horse.SetRun(true);
            // At Stop, riding clears running even though SetRun(true) was called, and the horse's
            // AI cannot be alerted; Run turns running back on.
            Assert.True(sadle.UpdateRiding(0.02f));
            Assert.False(horse.m_running);
            Assert.False(sadle.m_monsterAI.m_canBeAlerted);
            sadle.m_speed = Sadle.Speed.Run;
            Assert.True(sadle.UpdateRiding(0.02f));
            Assert.True(horse.m_running);

            // The scene must hold exactly one SpawnSystem, with exactly one spawner for the horse
            // prefab, and its spawn distance is 30.
            SpawnSystem.SpawnData spawn = Object.FindObjectsOfType<SpawnSystem>().Single().m_spawnLists
                .SelectMany(l => l.m_spawners).Single(d => d.m_prefab == HorseCreature.Prefab);
            Assert.Equal(30f, spawn.m_spawnDistance);
        }
    }
}
