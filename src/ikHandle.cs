/*
 * Lets this transform act as the target of one IK body part of a character: a hand or foot
 * effector of FullBodyBipedIK, or the LookAtIK solver for the head. The solver itself records who
 * owns the part. The part is free when its target is null and is owned by this handle when the
 * target is this transform. TakeControl attaches the handle, places it and raises the weights;
 * Release lowers them and clears the target through ReleaseFinal. _SysTakeControl claims the part
 * even while it is taken. The solver fields must be filled by _LinkCharacter before any other
 * method runs.
 */
using RootMotion.FinalIK;
using System.Collections;
using UnityEngine;

public class ikHandle : MonoBehaviour
{
    private CharacterControl _cc;
    private FullBodyBipedIK _ik;
    private LookAtIK _ikLook;
    /// <summary>
    /// Bone of the controlled part, read from the FullBodyBipedIK references by Attach and cleared
    /// by ReleaseFinal; the head bone comes from FullBodyBipedIK even for the LookAtIK part.
    /// </summary>
    private Transform _bptrans;
    private bool _system;

    public enum BodyPart
    {
        HeadLookAt = 0,
        LeftHand = 1,
        RightHand = 2,
        LeftFoot = 3,
        RightFoot = 4
    }
    public BodyPart bodyPart = BodyPart.LeftHand;
    


    public bool TakeControl(float positionWeight, float rotationWeight, Transform startPosition, float easeIn)
    {
        // Fails whenever any target is set, including this handle itself.
        if (!CanTakeControl())
        {
            return false;
        }

        // The handle is unparented before being placed; ikHandleManager reparents it after this
        // call returns.
        transform.parent = null;
        Attach();

        if (startPosition)
        {
            transform.position = startPosition.position;
            transform.rotation = startPosition.rotation;
        }
        else
        {
            // Without a start transform, the handle is placed on the bone recorded by Attach.
            SetHandleFromBodyPart();
        }

        EaseIn(easeIn, positionWeight, rotationWeight);

        return true;
    }

    public bool TakeControl(float positionWeight, float rotationWeight)
    {
        // No easing, so the weights are set at once.
        return TakeControl(positionWeight, rotationWeight, null, 0f);        
    }

    public bool TakeControl()
    {        
        return TakeControl(1f, 1f);
    }

    public bool CanTakeControl()
    {
        // Also false when this handle already owns the part, so a repeated TakeControl call fails.
        return GetCurrentTarget() == null;
    }

    public bool HasControl()
    {
        var target = GetCurrentTarget();
        return target != null && target == transform;
    }

    /// <summary>
    /// Does nothing unless this handle owns the part. An easeOut of zero or less releases the part
    /// in this call; otherwise the weights fade to zero and the part is released when they reach
    /// it.
    /// </summary>
    public void Release(float easeOut = 0f)
    {
        if (HasControl())
        {
            if (easeOut <= 0f)
            {
                ReleaseFinal();
            }
            else
            {
                EaseOut(easeOut, 0f, 0f, true);
            }
        }
    }

    public float GetPositionWeight()
    {
        float posWeight = 0f;
        switch (bodyPart)
        {
            case BodyPart.HeadLookAt:
                posWeight = _ikLook.solver.IKPositionWeight;
                break;
            case BodyPart.LeftHand:
                posWeight = _ik.solver.leftHandEffector.positionWeight;
                break;
            case BodyPart.RightHand:
                posWeight = _ik.solver.rightHandEffector.positionWeight;
                break;
            case BodyPart.LeftFoot:
                posWeight = _ik.solver.leftFootEffector.positionWeight;
                break;
            case BodyPart.RightFoot:
                posWeight = _ik.solver.rightFootEffector.positionWeight;
                break;
        }

        return posWeight;
    }

    /// <summary>
    /// The head part has no rotation weight here, so HeadLookAt returns 0.
    /// </summary>
    public float GetRotationWeight()
    {
        float rotWeight = 0f;
        switch (bodyPart)
        {
            case BodyPart.LeftHand:
                rotWeight = _ik.solver.leftHandEffector.rotationWeight;
                break;
            case BodyPart.RightHand:
                rotWeight = _ik.solver.rightHandEffector.rotationWeight;
                break;
            case BodyPart.LeftFoot:
                rotWeight = _ik.solver.leftFootEffector.rotationWeight;
                break;
            case BodyPart.RightFoot:
                rotWeight = _ik.solver.rightFootEffector.rotationWeight;
                break;
        }
        return rotWeight;
    }

    /// <summary>
    /// For HeadLookAt only pos is used, as the LookAt solver's IKPositionWeight.
    /// </summary>
    public void SetWeights(float pos, float rot)
    {
        switch (bodyPart)
        {
            case BodyPart.HeadLookAt:
                _ikLook.solver.IKPositionWeight = pos;
                break;
            case BodyPart.LeftHand:
                _ik.solver.SetEffectorWeights(FullBodyBipedEffector.LeftHand, pos, rot);
                break;
            case BodyPart.RightHand:
                _ik.solver.SetEffectorWeights(FullBodyBipedEffector.RightHand, pos, rot);
                break;
            case BodyPart.LeftFoot:
                _ik.solver.SetEffectorWeights(FullBodyBipedEffector.LeftFoot, pos, rot);
                break;
            case BodyPart.RightFoot:
                _ik.solver.SetEffectorWeights(FullBodyBipedEffector.RightFoot, pos, rot);
                break;
        }
    }

    public Transform GetBodyPartTransform()
    {
        return _bptrans;
    }

    private void _SetSystem()
    {
        _system = true;
    }

    /// <summary>
    /// Unlike TakeControl, this does not wait for the part to be free. If a target is set, it asks
    /// the character for its handle for this part, keeps that handle's bone and calls its
    /// ReleaseFinal. That call clears the part only if that handle owns it. This handle then starts
    /// at that bone's pose, or at its own bone after Attach, and gets full position weight at once.
    /// </summary>
    public void _SysTakeControl(float rotationWeight)
    {
        if (HasControl())
        {
            return;
        }

        Transform oldControl = null;
        if (GetCurrentTarget())
        {
            var cHand = _cc.GetIkHandle(bodyPart);
            oldControl = cHand.GetBodyPartTransform();
            cHand.ReleaseFinal();
        }
        
        

        transform.parent = null;
        Attach();

        if (oldControl)
        {
            transform.position = oldControl.position;
            transform.rotation = oldControl.rotation;
        }
        else
        {
            SetHandleFromBodyPart();
        }
        
        EaseIn(0f,1f,rotationWeight);        
    }

    private void _LinkCharacter(GameObject c)
    {
        _cc = c.GetComponent<CharacterControl>();
        _ik = _cc.GetComponent<FullBodyBipedIK>();
        _ikLook = _cc.GetComponent<LookAtIK>();
    }

    /// <summary>
    /// Null means the part is free; this handle owns the part when the value equals its own
    /// transform.
    /// </summary>
    private Transform GetCurrentTarget()
    {
        Transform target = null;
        switch (bodyPart)
        {
            case BodyPart.HeadLookAt:
                target = _ikLook.solver.target;
                break;
            case BodyPart.LeftHand:
                target = _ik.solver.leftHandEffector.target;
                break;
            case BodyPart.RightHand:
                target = _ik.solver.rightHandEffector.target;
                break;
            case BodyPart.LeftFoot:
                target = _ik.solver.leftFootEffector.target;
                break;
            case BodyPart.RightFoot:
                target = _ik.solver.rightFootEffector.target;
                break;
        }

        return target;
    }

    public void Attach()
    {
        // The weights are zeroed before the target changes, so the new target has no pull until
        // EaseIn or SetWeights raises them.
        SetWeights(0f, 0f);

        switch (bodyPart)
        {
            case BodyPart.HeadLookAt:
                _bptrans = _ik.references.head;
                _ikLook.solver.target = transform;
                break;
            case BodyPart.LeftHand:
                _bptrans = _ik.references.leftHand;
                _ik.solver.leftHandEffector.target = transform;
                break;
            case BodyPart.RightHand:
                _bptrans = _ik.references.rightHand;
                _ik.solver.rightHandEffector.target = transform;
                break;
            case BodyPart.LeftFoot:
                _bptrans = _ik.references.leftFoot;
                _ik.solver.leftFootEffector.target = transform;
                break;
            case BodyPart.RightFoot:
                _bptrans = _ik.references.rightFoot;
                _ik.solver.rightFootEffector.target = transform;
                break;
        }

        
    }

    /// <summary>
    /// Needs _bptrans from Attach, which is null again after ReleaseFinal.
    /// </summary>
    public void SetHandleFromBodyPart(bool position = true, bool rotation = true)
    {
        if (position)
        {
            transform.position = _bptrans.position;
        }

        if (rotation)
        {
            transform.rotation = _bptrans.rotation;
        }
    }

    public void EaseIn(float duration, float posWeight = 1f, float rotWeight = 1f)
    {
        // A duration of zero or less sets the weights in this same call.
        if (duration > 0f)
        {
            StartCoroutine(_EaseIn(duration, posWeight, rotWeight));
        }
        else
        {
            SetWeights(posWeight, rotWeight);
        }
    }

    public void EaseOut(float duration, float posWeight = 0f, float rotWeight = 0f, bool release = false)
    {
        if (duration > 0f)
        {
            StartCoroutine(_EaseOut(duration, posWeight, rotWeight, release));
        }
        else
        {
            SetWeights(posWeight, rotWeight);
            if (release)
            {
                ReleaseFinal();
            }
        }
    }

    /// <summary>
    /// Raises each weight linearly from its current value. Going from 0 to 1 over 0.5 s at 60 fps
    /// adds about 0.033 per frame and reaches 1 after about 30 frames. A weight already at or above
    /// its target is left unchanged, and the loop ends once neither weight is below its target.
    /// </summary>
    private IEnumerator _EaseIn(float duration, float posWeight = 1f, float rotWeight = 1f)
    {
        var pw = GetPositionWeight();
        var rw = GetRotationWeight();
        var pwDiff = posWeight - pw;
        var rwDiff = rotWeight - rw;
        bool transition = true;
        while (transition)
        {
            if (pw < posWeight)
            {
                // The step is scaled by the whole difference, so the full change takes duration
                // seconds whatever the starting value.
                pw += Time.deltaTime / duration * pwDiff;
                if (pw >= posWeight)
                {
                    pw = posWeight;
                }
            }

            if (rw < rotWeight)
            {
                rw += Time.deltaTime / duration * rwDiff;
                if (rw >= rotWeight)
                {
                    rw = rotWeight;                    
                }
            }
            SetWeights(pw,rw);
            transition = pw < posWeight || rw < rotWeight;

            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Only the owning handle changes anything here: it zeroes the weights, sets the target to null
    /// so the part is free again, forgets the bone and unparents itself.
    /// </summary>
    private void ReleaseFinal()
    {
        if (HasControl())
        {
            SetWeights(0f, 0f);

            switch (bodyPart)
            {
                case BodyPart.HeadLookAt:
                    _ikLook.solver.target = null;
                    break;
                case BodyPart.LeftHand:
                    _ik.solver.leftHandEffector.target = null;
                    break;
                case BodyPart.RightHand:
                    _ik.solver.rightHandEffector.target = null;
                    break;
                case BodyPart.LeftFoot:
                    _ik.solver.leftFootEffector.target = null;
                    break;
                case BodyPart.RightFoot:
                    _ik.solver.rightFootEffector.target = null;
                    break;
            }
            _bptrans = null;
            transform.parent = null;
        }
    }

    /// <summary>
    /// Mirrors _EaseIn by lowering each weight toward its target. When both weights arrive and
    /// release is set, ReleaseFinal runs in that same step.
    /// </summary>
    private IEnumerator _EaseOut(float duration, float posWeight, float rotWeight, bool release)
    {        
        var pw = GetPositionWeight();
        var rw = GetRotationWeight();
        var pwDiff = pw - posWeight;
        var rwDiff = rw - rotWeight;
        bool transition = true;
        while (transition)
        {
            if (pw > posWeight)
            {
                pw -= Time.deltaTime / duration * pwDiff;
                if (pw <= posWeight)
                {
                    pw = posWeight;
                }
            }

            if (rw > rotWeight)
            {
                rw -= Time.deltaTime / duration * rwDiff;
                if (rw <= rotWeight)
                {
                    rw = rotWeight;
                }
            }
            SetWeights(pw, rw);
            // Weights of 1 fading over 0.25 s at 60 fps take about 15 frames before the part is
            // freed; until then HasControl stays true.
            transition = pw > posWeight || rw > rotWeight;
            if (!transition && release)
            {
                ReleaseFinal();
            }

            yield return new WaitForEndOfFrame();
        }
    }
}
