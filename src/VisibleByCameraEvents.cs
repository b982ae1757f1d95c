/*
 * Starts Behavior Designer trees when the renderer becomes visible or invisible to a camera. If
 * checkForCover is set, it also starts trees when the character turns uncovered, partly covered or
 * covered. A coroutine repeatedly casts a ray from CameraManager's current camera to each check
 * point and counts the points whose first hit belongs to the character. Three private flags
 * remember the last reported state, so each cover tree starts only when that state changes.
 */
using System.Collections;
using UnityEngine;
using HeavyDutyInspector;
using BehaviorDesigner.Runtime;

[RequireComponent(typeof(Renderer))]
public class VisibleByCameraEvents : MonoBehaviour
{
    public CharacterControl character;
    public bool checkForCover;


    [HideConditional("checkForCover", true)]
    public GameObject[] checkPoints;
    [HideConditional("checkForCover", true)]
    public float checkInterval;

    [Header("Behaviors")]
    public BehaviorTree onBecameVisible;
    public BehaviorTree onBecameInvisible;
    [HideConditional("checkForCover", true)]
    public BehaviorTree onCovered;
    [HideConditional("checkForCover", true)]
    public BehaviorTree onCoveredPartly;
    [HideConditional("checkForCover", true)]
    public BehaviorTree onUncovered;

    bool _covered;
    bool _coveredPartly;
    bool _uncovered;
    private Renderer _renderer;
    private CameraManager _cm;

    void OnBecameInvisible()
    {
        StartBehavior(onBecameInvisible);
    }

    void OnBecameVisible()
    {
        StartBehavior(onBecameVisible);
    }
        
    void OnEnable()
    {                        
        // The renderer and CameraManager are looked up only here, so checkForCover must already be
        // set when the component is enabled, or the cover coroutine never starts.
        if (checkForCover)
        {
            _renderer = GetComponent<Renderer>();
            _cm = FindObjectOfType<CameraManager>();
            StartCoroutine(CheckForCover());
        }
    }

    void OnDisable()
    {
    }

    IEnumerator CheckForCover()
    {   
        yield return new WaitForEndOfFrame();
        while (checkForCover)
        {
            bool coveredPartly = false;
            bool fullcover = false;
            bool uncovered = false;
            int uncoveredCount = 0;

            foreach (GameObject g in checkPoints)
            {
                if (CheckPoint(g.transform))
                {                    
                    uncoveredCount++;
                }
            }

            // With an empty checkPoints array, the count 0 equals the length 0, so the state is
            // reported as uncovered.
            if (uncoveredCount == checkPoints.Length)
            {
                if (!_uncovered)
                {
                    _uncovered = true;
                    _coveredPartly = false;
                    _covered = false;
                    StartBehavior(onUncovered);
                }
            }
            else if (uncoveredCount == 0)
            {
                if (!_covered)
                {
                    _covered = true;
                    _coveredPartly = false;
                    _uncovered = false;
                    StartBehavior(onCovered);
                }
            }
            else if (!_coveredPartly)
            {
                _coveredPartly = true;
                _uncovered = false;
                _covered = false;
                StartBehavior(onCoveredPartly);
            }


            // Subtracts the last frame time from the interval: checkInterval 0.5 with a 0.02 s
            // frame waits 0.48 s. When the interval is no longer than a frame, it waits only for
            // the frame end.
            float waitFor = checkInterval - Time.deltaTime;
            if (waitFor > 0)
            {
                yield return new WaitForSeconds(waitFor);
            }
            else
            {
                yield return new WaitForEndOfFrame();
            }
        }

        yield return new WaitForEndOfFrame();
    }

    bool CheckPoint(Transform cp)
    {
        // A point counts as visible only while the renderer is visible and a main camera exists,
        // although the ray itself starts at CameraManager's current camera.
        if (_renderer.isVisible && Camera.main != null)
        {
            RaycastHit hit;
            Vector3 rayOrigin = _cm.currentCamera.transform.position;
            Vector3 dir = cp.position - rayOrigin;
            Debug.DrawRay(rayOrigin, dir, Color.red, 4f);

            if (Physics.Raycast(rayOrigin, dir, out hit))
            {
                if (CharacterUtil.IsCharacter(hit.collider.gameObject) 
                    && CharacterUtil.GetCharacterRoot(hit.collider.gameObject) == character)
                {                                        
                    return true;
                }
            }
        }
        return false;
    }

    protected void StartBehavior(BehaviorTree bt)
    {
        if (bt == null)
        {
            return;
        }
        else
        {
            // Passes the character's GameObject, or null, to BTUtil.SetGameObject under the name
            // m.character before the tree is enabled.
            BTUtil.SetGameObject(bt, "m.character", character != null ? character.gameObject : null);

            bt.EnableBehavior();
        }
    }
}
