/*
 * A laser that, while isLaserFire is set (csLaserFireController sets it from its key), casts its
 * beam along its forward each frame; the beam reflects off what it strikes up to ReflectCount
 * times, and each leg hits what it strikes through WeaponKitBase. A LineRenderer on the laser, if
 * any, shows the beam's legs while it fires.
 */
using UnityEngine;
using System.Collections.Generic;

public class csLaser_MirrorReflect : WeaponKitBase
{
	[HideInInspector]
	public bool isLaserFire;

	public string[] TargetTag;
	public int Damage = 1;
	public float LaserLength = 100f;
	public int ReflectCount = 3;

	private LineRenderer _Line;
	private List<Vector3> _BeamPoints = new List<Vector3>();

	void Awake()
	{
		_Line = GetComponent<LineRenderer>();
	}

	// Runs after the controller's Update, so the beam follows the flag in the frame it is set
	void LateUpdate()
	{
		if (_Line) _Line.enabled = isLaserFire;
		if (!isLaserFire) return;

		Vector3 start = transform.position;
		Vector3 direction = transform.forward;
		_BeamPoints.Clear();
		_BeamPoints.Add(start);

		// The first leg plus one leg per reflection
		for (int i = 0; i <= ReflectCount; i++)
		{
			RaycastHit hit;
			if (!CheckRaycastHit(start, direction, LaserLength, out hit))
			{
				_BeamPoints.Add(start + direction * LaserLength);
				break;
			}

			HitNoForce(hit.rigidbody, Damage, TargetTag);
			_BeamPoints.Add(hit.point);

			start = hit.point;
			direction = Vector3.Reflect(direction, hit.normal);
		}

		if (_Line)
		{
			_Line.positionCount = _BeamPoints.Count;
			for (int i = 0; i < _BeamPoints.Count; i++)
			{
				_Line.SetPosition(i, _BeamPoints[i]);
			}
		}
	}
}
