// Stand-in for Final IK (RootMotion.FinalIK): full-body and look-at IK components that move a bone toward its target by weight; no chain is solved.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class IKEffector
    {
        public Transform target;
        public float positionWeight;
        public float rotationWeight;
        internal readonly BonePose pose = new BonePose();
    }

    public class IKSolverFullBodyBiped
    {
        private readonly IKEffector leftHand = new IKEffector();
        private readonly IKEffector rightHand = new IKEffector();
        private readonly IKEffector leftFoot = new IKEffector();
        private readonly IKEffector rightFoot = new IKEffector();

        public IKEffector leftHandEffector
        {
            get { return leftHand; }
        }

        public IKEffector rightHandEffector
        {
            get { return rightHand; }
        }

        public IKEffector leftFootEffector
        {
            get { return leftFoot; }
        }

        public IKEffector rightFootEffector
        {
            get { return rightFoot; }
        }

        // Sets the weights of a limb effector (clamped to 0..1); the body, shoulder and thigh effectors are not modelled.
        public void SetEffectorWeights(FullBodyBipedEffector effector, float positionWeight, float rotationWeight)
        {
            IKEffector e = GetEffector(effector);
            if (e != null)
            {
                e.positionWeight = Mathf.Clamp01(positionWeight);
                e.rotationWeight = Mathf.Clamp01(rotationWeight);
            }
        }

        internal IKEffector GetEffector(FullBodyBipedEffector effector)
        {
            switch (effector)
            {
                case FullBodyBipedEffector.LeftHand:
                    return leftHand;
                case FullBodyBipedEffector.RightHand:
                    return rightHand;
                case FullBodyBipedEffector.LeftFoot:
                    return leftFoot;
                case FullBodyBipedEffector.RightFoot:
                    return rightFoot;
            }
            return null;
        }
    }

    public class FullBodyBipedIK : MonoBehaviour
    {
        public BipedReferences references = new BipedReferences();
        /// <summary>
        /// This stub never reads fixTransforms, whereas Final IK, when it is true, puts the
        /// solver's bones back to their initial local pose every Update.
        /// </summary>
        public bool fixTransforms = true;
        public IKSolverFullBodyBiped solver = new IKSolverFullBodyBiped();
        private Transform rootNode;

        /// <summary>
        /// Only stores both arguments, and rootNode is not read again, whereas Final IK passes the
        /// references to its solver to set up the bone chains.
        /// </summary>
        public void SetReferences(BipedReferences references, Transform rootNode)
        {
            this.references = references;
            this.rootNode = rootNode;
        }

        // After the animation: each limb bone moves toward its effector's target by the effector's weights.
        void LateUpdate()
        {
            if (references == null)
            {
                return;
            }
            Solve(solver.leftHandEffector, references.leftHand);
            Solve(solver.rightHandEffector, references.rightHand);
            Solve(solver.leftFootEffector, references.leftFoot);
            Solve(solver.rightFootEffector, references.rightFoot);
        }

        private static void Solve(IKEffector effector, Transform bone)
        {
            effector.pose.Restore(bone);
            if (bone == null || effector.target == null)
            {
                return;
            }
            float pw = Mathf.Clamp01(effector.positionWeight);
            float rw = Mathf.Clamp01(effector.rotationWeight);
            if (pw <= 0f && rw <= 0f)
            {
                return;
            }
            effector.pose.Save(bone);
            // With a position weight of 1, the hand or foot bone is placed on the target by
            // itself, apart from its parent bones. Final IK would bend the whole limb chain to
            // reach the target.
            bone.position = Vector3.Lerp(bone.position, effector.target.position, pw);
            bone.rotation = Quaternion.Slerp(bone.rotation, effector.target.rotation, rw);
            effector.pose.Solved(bone);
        }
    }

    public class IKSolverLookAt
    {
        public Transform target;
        public float IKPositionWeight = 1f;
        public float bodyWeight = 0.5f;
        public float headWeight = 0.5f;
        public LookAtBone[] spine = new LookAtBone[0];
        public LookAtBone head;
        internal readonly BonePose pose = new BonePose();

        public class LookAtBone
        {
            internal Transform transform;

            internal LookAtBone()
            {
            }

            public LookAtBone(Transform transform)
            {
                this.transform = transform;
            }
        }
    }

    public class LookAtIK : MonoBehaviour
    {
        public IKSolverLookAt solver = new IKSolverLookAt();

        // After the animation: the head turns toward the target by IKPositionWeight * headWeight. The spine is not turned.
        void LateUpdate()
        {
            Transform bone = solver.head == null ? null : solver.head.transform;
            solver.pose.Restore(bone);
            if (bone == null || solver.target == null)
            {
                return;
            }
            float w = Mathf.Clamp01(solver.IKPositionWeight) * Mathf.Clamp01(solver.headWeight);
            Vector3 direction = solver.target.position - bone.position;
            if (w <= 0f || direction == Vector3.zero)
            {
                return;
            }
            solver.pose.Save(bone);
            bone.rotation = Quaternion.Slerp(bone.rotation, Quaternion.LookRotation(direction), w);
            solver.pose.Solved(bone);
        }
    }

    // Keeps a bone's own (animated) local pose while IK holds it, so weights blend from that pose each frame
    // instead of piling up, and the bone returns to it when the IK lets go. If anything else moved the bone
    // since the last solve, that new pose is kept.
    internal class BonePose
    {
        private Transform bone;
        private bool holding;
        private Vector3 baseLocalPosition;
        private Quaternion baseLocalRotation;
        private Vector3 solvedLocalPosition;
        private Quaternion solvedLocalRotation;

        internal void Restore(Transform current)
        {
            if (holding && bone == current && bone != null
                && bone.localPosition == solvedLocalPosition && bone.localRotation == solvedLocalRotation)
            {
                bone.localPosition = baseLocalPosition;
                bone.localRotation = baseLocalRotation;
            }
            holding = false;
            bone = current;
        }

        internal void Save(Transform current)
        {
            bone = current;
            baseLocalPosition = current.localPosition;
            baseLocalRotation = current.localRotation;
        }

        internal void Solved(Transform current)
        {
            solvedLocalPosition = current.localPosition;
            solvedLocalRotation = current.localRotation;
            holding = true;
        }
    }
}
