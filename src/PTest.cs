/*
 * Test toggle. Each right-click swaps which of two object groups is active, starting with group A
 * as set in the scene and group B off. A left-click within 120 pixels of the screen's left edge
 * stops this object's BehaviorTree if it is running and starts it otherwise.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

public class PTest : MonoBehaviour {
    public GameObject[] groupA;
    public GameObject[] groupB;
    private bool toggle;
    BehaviorTree _bt;
    void Start() {
        TurnOn(groupB, false);
        _bt = GetComponent<BehaviorTree>();
    }
    void TurnOn(GameObject[] items, bool turnOn) {
        foreach (var item in items) {
            item.SetActive(turnOn);
        }
    }
    void Update() {
        if (Input.GetMouseButtonDown(1)) {
            toggle = !toggle;
            TurnOn(groupA, !toggle);
            TurnOn(groupB, toggle);
        }
        if (Input.GetMouseButtonDown(0))
            if (Input.mousePosition.x < 120)
                if (_bt.ExecutionStatus == TaskStatus.Running)
                    _bt.DisableBehavior();
                else
                    _bt.EnableBehavior();
    }
}
