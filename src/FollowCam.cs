/*
 * Keeps the camera at a fixed offset from a target, or lets the user orbit it around the target by
 * dragging, depending on uiPanning. Drag start and end come from InputManager. While dragging,
 * vertical and horizontal mouse movement rotate the camera about the target, and target motion is
 * added by translation.
 */
using UnityEngine;
using HeavyDutyInspector;

public class FollowCam : MonoBehaviour {
    
    public enum CamPan { None, Full, Horizontal, Vertical }

    public Transform target;
    public Vector3 offset;
    public CamPan uiPanning;
    [HideConditional("uiPanning", (int)CamPan.Full, (int)CamPan.Horizontal, (int)CamPan.Vertical)]
    public float panSensitivity = 10;
    [HideConditional("uiPanning", (int)CamPan.Full, (int)CamPan.Vertical)]
    public float yConstraint = 1;

    private bool uiPress = false;
    private float last_x, last_y = 0;

    private InputManager _im;
    private Vector3 lastTargetPos = Vector3.zero;

    void Start() {
        if (target) {
            lastTargetPos = target.transform.position;
        }

        _im = FindObjectOfType<InputManager>();
    }

    void Update() {
        if (uiPanning != CamPan.None) {
            // start
            if (!uiPress && _im.IsDragging()) {
                uiPress = true;
                last_x = Input.mousePosition.x;
                last_y = Input.mousePosition.y;
            }
            // end
            else if (uiPress && !_im.IsDragging()) {
                uiPress = false;
                // When a drag ends, the current camera-to-target vector becomes the new offset, so
                // the orbit is kept.
                offset = transform.position - target.position;
            }

            // movement
            if (uiPress) {
                float dif = 0;

                // up/down
                if (uiPanning != CamPan.Horizontal) {
                    dif = Input.mousePosition.y - last_y;

                    // lock y position
                    Vector3 temp_pos = transform.position;
                    Vector3 temp_rot = transform.eulerAngles;
                    // The angle in degrees is pixel delta × deltaTime × panSensitivity; for
                    // example, 20 px at 0.02 s with sensitivity 10 gives 4 degrees. If this drops
                    // the camera below yConstraint, the position and rotation saved just before
                    // are restored, cancelling this frame's tilt.
                    transform.RotateAround(target.position, -transform.right, dif * Time.deltaTime * panSensitivity);

                    // constrain
                    if (transform.position.y < yConstraint) {
                        transform.position = temp_pos;
                        transform.eulerAngles = temp_rot;
                    }
                }

                // left/right
                if (uiPanning != CamPan.Vertical) {
                    dif = Input.mousePosition.x - last_x;
                    transform.RotateAround(target.position, Vector3.down, dif * Time.deltaTime * panSensitivity);
                }

                // check target movement
                if (target.position != lastTargetPos) {
                    // The orbit centres on the target's current position, so target motion during
                    // a drag is added by moving the camera by the target's displacement since the
                    // last frame.
                    Vector3 targetMove = target.position - lastTargetPos;
                    transform.Translate(targetMove, Space.World);
                }

                // store last position
                last_x = Input.mousePosition.x;
                last_y = Input.mousePosition.y;
            }
            else {
                transform.position = target.position + offset;
            }

            // Updated every frame, dragging or not, so a drag only picks up new target movement.
            lastTargetPos = target.transform.position;

        }
        else {
            transform.position = target.position + offset;
        }
	}
}
