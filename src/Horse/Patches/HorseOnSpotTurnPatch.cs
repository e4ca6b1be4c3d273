/*
 * While a rider holds a horse at the Turn speed setting, replaces the turn speed with a value from
 * TurnRules.GroundTurnSpeed. That value is fed the horse's horizontal speed, the magnitude of the
 * velocity's x and z parts.
 */
using HarmonyLib;
using PelleTo.Core;
using UnityEngine;

namespace PelleTo.Horse.Patches;

[HarmonyPatch(typeof(Character), "UpdateRotation")]
internal static class HorseOnSpotTurnPatch
{
	private static void Prefix(Character __instance, ref float turnSpeed, Vector3 ___m_currentVel)
	{
		if (!HorseLookup.IsHorse(__instance))
		{
			return;
		}
		Sadle sadle = HorseLookup.SadleOf(__instance);
		if (sadle != null && sadle.m_speed == Sadle.Speed.Turn && sadle.HaveValidUser())
		{
			Vector2 horizontal = new Vector2(___m_currentVel.x, ___m_currentVel.z);
			turnSpeed = TurnRules.GroundTurnSpeed(turnSpeed, horizontal.magnitude);
		}
	}
}
