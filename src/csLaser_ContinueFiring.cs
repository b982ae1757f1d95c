/*
 * A laser that, while LaserFireLoop is set (csLaserFireController sets it from its key), casts its
 * beam along its forward each frame and hits what the beam strikes through WeaponKitBase. A
 * LineRenderer on the laser, if any, shows the beam while it fires.
 */
using UnityEngine;

public class csLaser_ContinueFiring : WeaponKitBase
{
	[HideInInspector]
	public bool LaserFireLoop;

	public string[] TargetTag;
	public int Damage = 1;
	public float LaserLength = 100f;

	private LineRenderer _Line;

	void Awake()
	{
		_Line = GetComponent<LineRenderer>();
	}

	// Runs after the controller's Update, so the beam follows the flag in the frame it is set
	void LateUpdate()
	{
		if (_Line) _Line.enabled = LaserFireLoop;
		if (!LaserFireLoop) return;

		Vector3 end = transform.position + transform.forward * LaserLength;
		RaycastHit hit;
		if (CheckRaycastHit(transform.position, transform.forward, LaserLength, out hit))
		{
			end = hit.point;
			HitNoForce(hit.rigidbody, Damage, TargetTag);
		}

		if (_Line)
		{
			_Line.positionCount = 2;
			_Line.SetPosition(0, transform.position);
			_Line.SetPosition(1, end);
		}
	}
}
