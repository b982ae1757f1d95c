/*
 * Each frame, overrides the local rotation of the object holding the rifle to match the owning
 * character's state. Start finds the nearest CharacterControl on this object or its parents and
 * records the starting rotation. LateUpdate then sorts the character into idle, moving or aiming,
 * standing or crouched, and applies the tweak rotation for that state if it is enabled. Otherwise
 * it puts back the starting rotation.
 */
using UnityEngine;
using HeavyDutyInspector;

public class HoldRifleTweek : MonoBehaviour
{
    CharacterControl _cc;
    private enum CharState
    {
        None,
        IdleNormal,
        MovingNormal,
        AimNormal,
        IdleCrouch,
        MovingCrouch,
        AimCrouch
    }

    void Start()
    {
        // Walks up from this object through each parent and stops at the first CharacterControl
        // found.
        for (var t = transform; t; t = t.parent)
        {
            _cc = t.gameObject.GetComponent<CharacterControl>();
            if (_cc)
            {
                break;
            }
        }
        if (_cc == null)
        {
            Debug.LogError("No CharacterControl found!");
        }
        // Taken once at start; LateUpdate restores it every frame before any tweak is applied.
        defaultRotation = this.transform.localEulerAngles;
    }

    void _UpdateState()
    {
        // With no weapon item the state stays None and only the default rotation is used.
        _state = CharState.None;
        if (_cc.GetCurrentWeaponItem() != null)
        {
            // Crouching is checked first, then aiming comes before moving, so a crouched, moving,
            // aiming character counts as AimCrouch.
            if (_cc.IsCrouched())
            {
                if (_cc.WeaponIsAiming())
                {
                    _state = CharState.AimCrouch;
                }
                else if (_cc.IsMoving(false))
                {
                    _state = CharState.MovingCrouch;
                }
                else
                {
                    _state = CharState.IdleCrouch;
                }
            }
            else
            {
                if (_cc.WeaponIsAiming())
                {
                    _state = CharState.AimNormal;
                }
                else if (_cc.IsMoving(false))
                {
                    _state = CharState.MovingNormal;
                }
                else
                {
                    _state = CharState.IdleNormal;
                }
            }
        }
    }

    public bool debugPauseAim;

    public bool tweekIdleNormal;
    /// <summary>
    /// Each rotation field is shown in the inspector according to its matching tweak flag.
    /// </summary>
    [HideConditional("tweekIdleNormal", true)]
    public Vector3 idleNormalRotation;
    public bool tweekMovingNormal;
    [HideConditional("tweekMovingNormal", true)]
    public Vector3 movingNormalRotation;
    public bool tweekNormalAim;
    [HideConditional("tweekNormalAim", true)]
    public Vector3 normalAimRotation;

    public bool tweekIdleCrouch;
    [HideConditional("tweekIdleCrouch", true)]
    public Vector3 idleCrouchRotation;
    public bool tweekMovingCrouch;
    [HideConditional("tweekMovingCrouch", true)]
    public Vector3 movingCrouchRotation;
    public bool tweekCrouchAim;
    [HideConditional("tweekCrouchAim", true)]
    public Vector3 crouchAimRotation;

    private Vector3 defaultRotation;

    private bool debugStopped;

    private CharState _state;

    /// <summary>
    /// LateUpdate runs after all Update calls and after animation is applied, so these angles
    /// override the animated pose for this frame.
    /// </summary>
    void LateUpdate()
    {
        _UpdateState();

        // Resetting first means a state whose tweak flag is off gets the default rotation, not the
        // rotation left from the last state.
        transform.localEulerAngles = defaultRotation;

        switch (_state)
        {
            case CharState.AimCrouch:
                {
                    if (tweekCrouchAim)
                    {
                        transform.localEulerAngles = crouchAimRotation;
                    }
                    break;
                }
            case CharState.AimNormal:
                {
                    if (tweekNormalAim)
                    {
                        transform.localEulerAngles = normalAimRotation;
                    }
                    break;
                }
            case CharState.IdleCrouch:
                {
                    if (tweekIdleCrouch)
                    {
                        transform.localEulerAngles = idleCrouchRotation;
                    }
                    break;
                }
            case CharState.IdleNormal:
                {
                    if (tweekIdleNormal)
                    {
                        transform.localEulerAngles = idleNormalRotation;
                    }
                    break;
                }
            case CharState.MovingCrouch:
                {
                    if (tweekMovingCrouch)
                    {
                        transform.localEulerAngles = movingCrouchRotation;
                    }
                    break;
                }
            case CharState.MovingNormal:
                {
                    if (tweekMovingNormal)
                    {
                        transform.localEulerAngles = movingNormalRotation;
                    }
                    break;
                }
            case CharState.None:
                break;
        }
    }
}
