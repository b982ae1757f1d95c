/*
 * Turns the camera 180 degrees about world Y and negates the FollowCam offset in X and Z, and
 * ResetOrientation restores the yaw and offset saved at Start. ResetOrientation does nothing until
 * a swap has happened. A second SwapOrientation returns to the starting view, because 180 plus 180
 * is 360 and a double negation cancels, but swapped stays true.
 */
using UnityEngine;

public class CamSwapOrientation : MonoBehaviour {

    private float startYaw;
    private float startOffsetX;
    private float startOffsetZ;
    private bool swapped;
    public void Start () {
        startYaw = transform.eulerAngles.y;
        FollowCam fc = GetComponent<FollowCam>();
        if (fc) {
            startOffsetX = fc.offset.x;
            startOffsetZ = fc.offset.z;
        }
    }
    public void SwapOrientation () {
        Vector3 ve = transform.eulerAngles;
        ve.y += 180;
        transform.eulerAngles = ve;

        FollowCam fc = GetComponent<FollowCam>();
        if (fc) {
            fc.offset.x = -fc.offset.x;
            fc.offset.z = -fc.offset.z;
        }
        swapped = true;
    }
    public void ResetOrientation () {
        if (!swapped) return;
        Vector3 ve = transform.eulerAngles;
        ve.y = startYaw;
        transform.eulerAngles = ve;

        FollowCam fc = GetComponent<FollowCam>();
        if (fc) {
            fc.offset.x = startOffsetX;
            fc.offset.z = startOffsetZ;
        }
        swapped = false;
    }
}
