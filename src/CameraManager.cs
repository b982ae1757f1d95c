/*
 * Keeps one active camera among the scene's cameras and switches between them, either instantly or
 * by tweening a hidden transition camera with DOTween from the current view to the target view. It
 * also draws a full-screen colour fade. Awake picks the starting camera and builds the transition
 * camera. Every completed switch goes through _InstantSwitch, which records the previous camera.
 * Fading runs from Update through SetTime, with From and To shared between the Fade* starters and
 * the per-frame lerp.
 */
using UnityEngine;
using DG.Tweening;

public class CameraManager : MonoBehaviour {
    public Camera currentCamera;
    private Camera transitionCamera;
    private Camera mainCamera;
    private Camera prevCamera;
    private bool isSwitching = false;
    private Camera[] _cams;
    /// <summary>
    /// The three tweens run together, but only the move tween carries the completion callback; a
    /// non-null _twMove is how CancelSwitch tells that a transition is running.
    /// </summary>
    private Tweener _twMove;
    private Tweener _twFov;
    private Tweener _twRotate;

    public bool disableNonCurrent = true;

	void Awake() {
        // grab all the cameras in the scene and store them
        _cams = FindObjectsOfType<Camera>();
        // If currentCamera is set in the inspector, it becomes the main camera and every other
        // camera is disabled. Otherwise the first camera tagged MainCamera is chosen. Cameras
        // found before it take the else branch and later ones take the first branch, so with
        // disableNonCurrent both groups end up disabled.
        foreach (Camera c in _cams) {
            // let the scene decide the starting camera if one is specified (for convenience)
            if (currentCamera != null) {
                mainCamera = currentCamera;
                if (c != currentCamera && disableNonCurrent)
                {
                    _EnableCam(c, false);
                }
            }
            else if (c.tag == "MainCamera")
            {
                currentCamera = c;
                mainCamera = currentCamera;
            }
            else {
                // disable all cameras except the starting one
                if (disableNonCurrent) {
                    _EnableCam(c, false);
                }
            }
        }

        // set up transition camera stuff
        if (transitionCamera == null) {
            // The transition camera gets an AudioListener and GUILayer only when the main camera
            // has them, so audio and GUI keep working while the real cameras are off
            // mid-transition. It stays inactive until a timed switch starts.
            GameObject go = new GameObject();
        
            transitionCamera = go.AddComponent<Camera>();
            if (mainCamera.GetComponent<AudioListener>() != null) {
                go.AddComponent<AudioListener>();
            }
            if (mainCamera.GetComponent<GUILayer>() != null) {
                go.AddComponent<GUILayer>();
            }

            transitionCamera.name = "_transitionCam";
            transitionCamera.transform.parent = transform;
            transitionCamera.gameObject.SetActive(false);
        }
    }

    public delegate void CamSwitchEvent();
    #region Events
    public event CamSwitchEvent OnSwitchComplete;
    #endregion

    /// <summary>
    /// Switching logic
    /// </summary>
    public void SwitchToMainCam(float time = 0, bool ignoreTimescale = false) {
        // Already on the main camera, so finish at once; OnSwitchComplete still fires for callers
        // that wait on it.
        if (currentCamera == mainCamera) {
            _Complete(mainCamera);
            return;
        }

        _SwitchToCam(mainCamera, time, ignoreTimescale);
    }
    public void SwitchToPrevCam(float time = 0, bool ignoreTimescale = false) {
        // With no previous camera yet, completes on the current one so the event is still raised.
        if (prevCamera == null) {
            _Complete(currentCamera);
            return;
        }
        
        _SwitchToCam(prevCamera, time, ignoreTimescale);
    }
    public void SwitchToCam(Camera cam) { SwitchToCam(cam, 0); }
    public void SwitchToCam(Camera cam, float time) { _SwitchToCam(cam, time, false); }
    public void SwitchToCam(Camera cam, float time, bool ignoreTimescale) {
        _SwitchToCam(cam, time, ignoreTimescale);
    }

    /// <summary>
    /// Kills the tweens without completing them, so _Complete never runs; the camera active before
    /// the switch is re-enabled and currentCamera and prevCamera stay unchanged.
    /// </summary>
    public void CancelSwitch() {
        if (_twMove != null) {
            _twMove.Kill(false);
            _twFov.Kill(false);
            _twRotate.Kill(false);

            _twMove = null;
            _twFov = null;
            _twRotate = null;
            _EnableCam(currentCamera, true);
        }

        transitionCamera.gameObject.SetActive(false);
        isSwitching = false;
    }

    /// <summary>
    /// Matches transform and projection so the transition starts exactly at the current view.
    /// </summary>
    private void _CopyCam(Camera source, Camera dest) {
        dest.transform.position = source.transform.position;
        dest.transform.rotation = source.transform.rotation;
        dest.aspect = source.aspect;
        dest.depth = source.depth;
        dest.farClipPlane = source.farClipPlane;
        dest.fieldOfView = source.fieldOfView;
        dest.hdr = source.hdr;
        dest.backgroundColor = source.backgroundColor;
        dest.orthographic = source.orthographic;
        dest.nearClipPlane = source.nearClipPlane;
        dest.useOcclusionCulling = source.useOcclusionCulling;
    }

    private void _InstantSwitch(Camera cam) {
        _EnableCam(currentCamera, false);
        _EnableCam(cam, true);

        // prevCamera changes only on a real change, so switching to the current camera keeps the
        // history.
        if (cam != currentCamera) prevCamera = currentCamera;
        currentCamera = cam;
    }

    /// <summary>
    /// A switch in progress is cancelled first. A time of zero or less switches instantly and does
    /// not raise OnSwitchComplete.
    /// </summary>
    private void _SwitchToCam(Camera cam, float transitionTime, bool ignoreTimescale) {
        if (isSwitching) {
            CancelSwitch();
        }

        if (transitionTime <= 0) {
            _InstantSwitch(cam);
            return;
        }

        isSwitching = true;

        // Until _Complete runs, currentCamera still names the old, now disabled camera. Position,
        // field of view and euler rotation tween over the same time. SetUpdate(ignoreTimescale)
        // lets them run while Time.timeScale is zero.
        _CopyCam(currentCamera, transitionCamera);

        Vector3 endPos = cam.transform.position;
        Vector3 endRot = cam.transform.eulerAngles;

        transitionCamera.gameObject.SetActive(true);
        _EnableCam(currentCamera, false);

        _twMove = transitionCamera.transform.DOMove(endPos, transitionTime);
        _twMove.SetUpdate(ignoreTimescale);
        _twFov = DOTween.To(delegate() {
            return transitionCamera.fieldOfView;
        }, delegate(float x) {
            transitionCamera.fieldOfView = x;
        }, cam.fieldOfView, transitionTime);
        _twFov.SetUpdate(ignoreTimescale);
        _twRotate = transitionCamera.transform.DORotate(endRot, transitionTime);
        _twRotate.SetUpdate(ignoreTimescale);

        _twMove.OnComplete(delegate() {
            _Complete(cam);
        });
    }

    private void _Complete(Camera cam) {
        _InstantSwitch(cam);
        transitionCamera.gameObject.SetActive(false);
        isSwitching = false;

        if (OnSwitchComplete != null) OnSwitchComplete();
    }

    /// <summary>
    /// The GUILayer and AudioListener on the camera's object are toggled with it, so only the
    /// active camera listens and draws GUI.
    /// </summary>
    private void _EnableCam(Camera c, bool enabled) {
        c.enabled = enabled;
        GUILayer guiLayer = c.gameObject.GetComponent<GUILayer>();
        if (guiLayer != null) guiLayer.enabled = enabled;
        AudioListener audioListener = c.gameObject.GetComponent<AudioListener>();
        if (audioListener != null) audioListener.enabled = enabled;
    }

    // --------------------------------------------------------------------
    // Fading

    private float fadeDuration;
    private float fadeRunningTime;
    private bool isFading = false;
    private bool isFaded = false;
    private GUITexture guiTexture;
    private Color From = Color.clear;
    private Color To = Color.black;

    public bool IsSwitching() {
        return isSwitching;
    }

    public bool IsFading() {
        return isFading;
    }
    public bool IsFaded() {
        return isFaded;
    }

    /// <summary>
    /// Time.deltaTime is scaled, so a fade pauses while Time.timeScale is zero.
    /// </summary>
    void Update() {
        if (isFading) {
            fadeRunningTime += Time.deltaTime;
            SetTime(fadeRunningTime, Time.deltaTime);
        }
    }


    public void FadeTo(Color c, float duration) {
        From = Color.clear;
        To = c;
        StartFade(duration);
    }
    public void FadeFrom(Color c, float duration) {
        From = c;
        To = Color.clear;
        StartFade(duration);
    }

    /// <summary>
    /// Starts from the colour the last fade ended on; for example, after FadeTo(red) this fades red
    /// back to clear.
    /// </summary>
    public void FadeFromCurrent(float duration) {
        From = To;
        To = Color.clear;
        StartFade(duration);
    }


    public void FadeToBlack(float duration) {
        From = Color.clear;
        To = Color.black;
        StartFade(duration);
    }
    public void FadeFromBlack(float duration) {
        From = Color.black;
        To = Color.clear;
        StartFade(duration);
    }

    /// <summary>
    /// The overlay is a GUITexture on this object, created once with a 1x1 texture sized to the
    /// screen; later calls reuse it.
    /// </summary>
    private void InitFade() {
        guiTexture = gameObject.GetComponent<GUITexture>();
        if (guiTexture == null) {
            guiTexture = gameObject.AddComponent<GUITexture>();
            guiTexture.enabled = false;
            guiTexture.texture = new Texture2D(1, 1);
            guiTexture.pixelInset = new Rect(0, 0, Screen.width, Screen.height);
            guiTexture.color = Color.clear;
        }
    }

    private void FadeToColor(Color from, Color to, float transition) {
        if (guiTexture != null) {
            guiTexture.color = Color.Lerp(from, to, transition);
        }
    }

    /// <summary>
    /// Within [0, fadeDuration] the colour is lerped by time/fadeDuration; for example, time 0.5 of
    /// 2 is 25% of the way from From to To. Past the end, while the overlay is shown, it snaps to
    /// To and hides if To is clear. isFaded then records whether a colour is left on screen.
    /// </summary>
    public void SetTime(float time, float deltaTime) {
        if (guiTexture != null) {
            if (time >= 0 && time <= fadeDuration) {
                guiTexture.enabled = true;
                UpdateTime(time, deltaTime);
            }
            else if (guiTexture.enabled) {
                FadeToColor(From, To, 1);
                if (To == Color.clear) {
                    guiTexture.enabled = false;
                }

                isFading = false;
                isFaded = To != Color.clear;
            }
        }
    }

    public void UpdateTime(float time, float deltaTime) {
        float transition = time / fadeDuration;
        FadeToColor(From, To, transition);
    }

    /// <summary>
    /// The inset is reset to the current screen size on every start, and frame zero is applied at
    /// once.
    /// </summary>
    private void StartFade(float duration) {
        InitFade();
        fadeDuration = duration;
        guiTexture.enabled = true;
        guiTexture.pixelInset = new Rect(0, 0, Screen.width, Screen.height);
        guiTexture.color = From;

        isFading = true;
        fadeRunningTime = 0;
        SetTime(fadeRunningTime, 0);
    }
}
