/*
 * Names the four limb chains and nine effectors of a full-body biped, with Body as effector 0.
 */
using UnityEngine;

namespace RootMotion.FinalIK {
	/// <summary>
	/// Enumerated pointers to each chain in BipedIK
	/// </summary>
	[System.Serializable]	
	public enum FullBodyBipedChain
	{
		LeftArm,
		RightArm,
		LeftLeg,
		RightLeg
	};

	[System.Serializable]	
	public enum FullBodyBipedEffector
	{
		Body,
		LeftShoulder,
		RightShoulder,
		LeftThigh,
		RightThigh,
		LeftHand,
		RightHand,
		LeftFoot,
		RightFoot,
	};
}
