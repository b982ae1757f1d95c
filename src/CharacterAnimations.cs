/*
 * When the character starts, each assigned clip is passed to the required CharacterControl's
 * OverrideAnimation under a fixed key; unassigned slots are left alone.
 */
using UnityEngine;

[RequireComponent(typeof(CharacterControl))]
public class CharacterAnimations : MonoBehaviour {

    public AnimationClip normalIdle;
    public AnimationClip normalMove;
    public AnimationClip crouchIdle;
    public AnimationClip crouchMove;
    public AnimationClip takeDown;

    private CharacterControl _cc;

    void Start() {
        _cc = GetComponent<CharacterControl>();

        // Unity's object-to-bool test is false for a missing clip.
        if (normalIdle) {
            _cc.OverrideAnimation("normal-idle", normalIdle);
        }

        if (normalMove) {
            _cc.OverrideAnimation("normal-move", normalMove);
        }

        if (crouchIdle) {
            _cc.OverrideAnimation("crouch-idle", crouchIdle);
        }

        if (crouchMove) {
            _cc.OverrideAnimation("crouch-move", crouchMove);
        }

        if (takeDown) {
            _cc.OverrideAnimation("take-down", takeDown);
        }
    }

}
