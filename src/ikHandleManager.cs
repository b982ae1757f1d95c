/*
 * Claims one IK body part of a character for a handle and parents the handle to this object so the
 * handle follows it. The part is released when this object is destroyed.
 */
using UnityEngine;

public class ikHandleManager : MonoBehaviour
{
    public CharacterControl character;
    public bool takePositionOfPart;
    public bool keepTrying;

    private ikHandle handle;
    public ikHandle.BodyPart bodyPart = ikHandle.BodyPart.LeftHand;

    public float easeIn = 0.5f;
    public float positionWeight = 1f;
    public float rotationWeight = 1f;

    // Use this for initialization
    void Start () {
        if (character)
        {
            handle = character.GetIkHandle(bodyPart);
            if (handle.CanTakeControl())
            {
                TakeControl();
            }

        }	
	}

    private void OnDestroy()
    {
        Release();
    }

    public void TakeControl()
    {
        if (handle && handle.CanTakeControl())
        {
            // With takePositionOfPart, the handle starts on the bone; otherwise it starts at this
            // object's pose. Either way the weights ease in over easeIn seconds.
            handle.TakeControl(positionWeight, rotationWeight, takePositionOfPart ? null : transform, easeIn);
            handle.transform.parent = transform;
        }
    }

    public void Release(float easeOut = 0f)
    {
        if (handle && handle.HasControl())
        {
            handle.Release(easeOut);
            handle.transform.parent = null;
            handle = null;
        }
    }

    private void Update()
    {
        // With keepTrying, a part owned by another handle is claimed as soon as its target becomes
        // null.
        if (handle && keepTrying && !handle.HasControl() && handle.CanTakeControl())
        {
            TakeControl();
        }
    }
}
