/*
 * Static quaternion helpers: re-expressing a from-to rotation as a turn about a chosen axis,
 * moving a rotation into another rotation's local frame, finding the relative rotation between two
 * orientations, and snapping a vector to its nearest signed world axis. The methods share no state
 * and each depends only on its arguments.
 */
using UnityEngine;

namespace RootMotion {
    
    // A collection of handy methods for working with quaternions
    public static class QuaTools {

        // From 1 axis to another
        public static Quaternion FromToAroundAxis(Vector3 fromDirection, Vector3 toDirection, Vector3 axis) {
            Quaternion f = Quaternion.FromToRotation(fromDirection, toDirection);
            
            float angle = 0f;
            Vector3 axisV = Vector3.zero;
            f.ToAngleAxis (out angle, out axisV);

            // The dot product's sign shows whether the rotation axis points with or against the
            // given axis. A negative sign flips the angle so the turn keeps its direction about
            // axis, and any tilt of the original axis is dropped.
            float dot = Vector3.Dot(axisV, axis);
            if (dot < 0f) angle = -angle;
            
            return Quaternion.AngleAxis(angle, axis);
        }

        // Adapted from: http://answers.unity3d.com/questions/372371/quaternion-to-local-space-quaternion-in-same-direc.html
        public static Quaternion RotationToLocalSpace(Quaternion space, Quaternion rotation) {
            return Quaternion.Inverse(Quaternion.Inverse(space) * rotation);
        }

        // Returns a quaternion representing the difference between "from" and "to"
        public static Quaternion FromToRotation(Quaternion from, Quaternion to) {
            if (to == from) return Quaternion.identity;
            // The result, applied after from, gives to.
            return to * Quaternion.Inverse(from);
        }

        public static Vector3 GetAxis(Vector3 v) {
            // returns closest signed main axis
            Vector3 a = Vector3.right; 
            bool neg = false;
            float t = Vector3.Dot(v, Vector3.right); 
            float m = Mathf.Abs(t); 
            if(t < 0) neg = true;
            t = Vector3.Dot(v, Vector3.up); 
            float d = Mathf.Abs(t);
            if(d > m) { 
                m = d; 
                a = Vector3.up; 
                neg = t < 0;
            }
            t = Vector3.Dot(v, Vector3.forward); 
            d = Mathf.Abs(t);
            if(d > m) { 
                a = Vector3.forward; 
                neg = t < 0;
            }
            if(neg) a = -a;
            return a;
        }
    }
}
