/*
 * Gives the rider's hand positions for the reins. Each grip pairs a hand bone with a local offset.
 * The offset is read once from the player prefab as the distance from the hand bone to the
 * equipment attach point, so the reins meet the held position rather than the wrist. Both grips
 * share these static offsets, and Position turns them into world space each time it is read.
 */
using UnityEngine;

namespace PelleTo.Horse;

internal readonly struct RiderGrip
{
	private readonly Transform _bone;

	private readonly Vector3 _offset;

	/// <summary>
	/// Offsets are read only once per session and are shared by every grip.
	/// </summary>
	private static bool s_offsetsRead;

	private static Vector3 s_offsetL;

	private static Vector3 s_offsetR;

	public bool IsValid => _bone != null;

	/// <summary>
	/// Callers must check IsValid first, because a null bone would throw here.
	/// </summary>
	public Vector3 Position => _bone.TransformPoint(_offset);

	private RiderGrip(Transform bone, Vector3 offset)
	{
		_bone = bone;
		_offset = offset;
	}

	/// <summary>
	/// Both grips are always assigned, even when one bone is missing. The method returns true only
	/// if both hand bones exist.
	/// </summary>
	public static bool TryGet(Player player, out RiderGrip left, out RiderGrip right)
	{
		ReadOffsets();
		Transform leftHand = Utils.GetBoneTransform(player.m_animator, HumanBodyBones.LeftHand);
		Transform rightHand = Utils.GetBoneTransform(player.m_animator, HumanBodyBones.RightHand);
		left = new RiderGrip(leftHand, s_offsetL);
		right = new RiderGrip(rightHand, s_offsetR);
		return leftHand != null && rightHand != null;
	}

	private static void ReadOffsets()
	{
		if (s_offsetsRead)
		{
			return;
		}
		GameObject playerPrefab = Game.instance != null ? Game.instance.m_playerPrefab : null;
		VisEquipment equipment = playerPrefab != null ? playerPrefab.GetComponent<VisEquipment>() : null;
		// The flag is set before the VisEquipment check, so a prefab without it is not retried
		// each time. The offsets then stay zero and the reins end at the hand bone origin.
		s_offsetsRead = true;
		if (equipment == null)
		{
			Plugin.Log.LogWarning("[PelleTo] Spieler-Prefab ohne VisEquipment -- Zuegel enden am Handgelenk.");
			return;
		}
		s_offsetL = OffsetFromBone(playerPrefab.transform, HumanBodyBones.LeftHand, equipment.m_leftHand);
		s_offsetR = OffsetFromBone(playerPrefab.transform, HumanBodyBones.RightHand, equipment.m_rightHand);
	}

	/// <summary>
	/// Finds the hand bone by the HumanBodyBones enum name, then gives the attach point's position
	/// in that bone's local space. If either transform is missing, it returns zero.
	/// </summary>
	private static Vector3 OffsetFromBone(Transform root, HumanBodyBones bone, Transform attach)
	{
		Transform boneTransform = Utils.FindChild(root, bone.ToString(), Utils.IterativeSearchType.DepthFirst);
		if (boneTransform == null || attach == null)
		{
			return Vector3.zero;
		}
		return boneTransform.InverseTransformPoint(attach.position);
	}
}
