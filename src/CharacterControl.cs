/*
 * Controls one humanoid character: its inventory, drawing, aiming and using weapons, take downs,
 * NavMeshAgent movement, dragging bodies, stance, FinalIK handles, ragdoll recovery and
 * line-of-sight checks. Most public orders set a pending flag and start a _START coroutine. That
 * coroutine ends conflicting actions and waits in _WaitMutex until the shared MUTEX counter is
 * zero. It then starts an _EXECUTE coroutine that does the tweened IK work and clears the flags,
 * while _END coroutines stop it. A second path stores requested mode and stance in
 * _modeR/_stanceR, and Update applies them through _UpdateStateTransitions unless
 * _isCompletingAnimation is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using HeavyDutyInspector;

/// <summary>
/// Awake and setKinematic use Animator, Rigidbody and Collider components on this same GameObject
/// without null checks, so all three must exist. The humanoid bone map must also resolve the head,
/// hands, feet, hips and toes that the IK, drag and ragdoll code reads.
/// </summary>
public class CharacterControl : MonoBehaviour
{
    // types of characters
    public enum CharacterTypeTag
    {
        /// <summary>
        /// OnChangeTag maps Player to the "Player" tag and every other value to "NPC", across the
        /// whole hierarchy.
        /// </summary>
        Player = 0		,
        NPC
    }
    
    // orders
    public enum CharacterOrder
    {
        None    = 0     ,
        MoveTo          ,
        TakeDown        ,
        WeaponUse
    }

    // modes
    public enum CharacterMode
    {
        /// <summary>
        /// _UpdateStateTransitions acts only on requests for None and Aim; the other modes can be
        /// stored by _RequestMode but start no transition there.
        /// </summary>
        None    = 0     ,
        Drag            ,
        Aim             ,
        LookAt
    }

    // types of stances
    public enum CharacterStance
    {
        /// <summary>
        /// Normal is 0, the default for enum fields, so _stance and _stanceR both start at Normal
        /// and no stance transition runs on the first Update.
        /// </summary>
        Normal = 0      ,
        Crouch

    }

    // what we are looking at
    public enum CanSeeTarget
    {
        /// <summary>
        /// With Head, Awake overwrites canSeeTargetObject with the head bone. With Custom, the
        /// inspector value is kept and must be set, because CanSee reads it on the other character
        /// without a null check.
        /// </summary>
        Head = 0        ,
        Custom
    }

    /// <summary>
    /// 캐릭터 타입 PC OR NPC
    /// </summary>
    [ChangeCheckCallback("OnChangeTag")]
    public CharacterTypeTag typeTag;

	/// <summary>
    /// 캐릭터 처리 UNIT OR NONUNIT
    /// </summary>
    private CharacterOrder _order;

    // for internals to track state
    private CharacterMode _mode;
    /// <summary>
    /// _stance holds the confirmed stance and _stanceR the requested one; Update starts a stance
    /// coroutine whenever they differ, and that coroutine confirms the new value when done.
    /// </summary>
    private CharacterStance _stance;

    // for requesting a state
    private CharacterMode _modeR;
    /// <summary>
    /// Character whose head _RunAimIKImpl aims at; null means aiming without a target. Both
    /// _RequestMode overloads set it.
    /// </summary>
    private CharacterControl _modeR_target;
    private CharacterStance _stanceR;
    /// <summary>
    /// Read by WeaponUse, which passes it to the weapon's UseItem. It can hold an object with no
    /// CharacterControl when the GameObject overload of _RequestMode is used.
    /// </summary>
    private GameObject _currentModeTarget;    // caches current target (when target is changed via animation)
    /// <summary>
    /// The CharacterControl overload of _RequestMode resets it to zero, and only the GameObject
    /// overload stores a real hit point.
    /// </summary>
    private Vector3 _currentModeUihit;        // caches current hit-point

    /// <summary>
    /// ApplyDamage divides incoming damage by armor * (1 + armorBuff). For example, armor 20 with
    /// armorBuff 0.5 gives 30, so a 90-point hit removes 3 health. No shown code clamps health at
    /// zero.
    /// </summary>
    [Header("Stats")]
	/// <summary>
    /// health of character
    /// </summary>
    public int health = 100;                        

    /// <summary>
    /// armor rating
    /// </summary>
    public int armor = 20;                          
    
    /// <summary>
    /// up to 100% support... 0.85 means 85% (armor is increased)
    /// </summary>
    public float armorBuff = 0f;

    /// <summary>
    /// 캐릭터 GAMEOBJECT의 animasion controller
    /// </summary>
	private Animator animator;                    // my animator
    
    /// <summary>
    /// Found or created in Awake. It is disabled while ragdolled and when disableIK is set, and
    /// EnableIK toggles it directly.
    /// </summary>
    private RootMotion.FinalIK.FullBodyBipedIK _ik;
    private RootMotion.FinalIK.LookAtIK _ikLook;
    /// <summary>
    /// Child object created in Start. AlignmentGun moves it to the pose the weapon should take when
    /// aimed, and the aim coroutines tween the weapon onto that pose.
    /// </summary>
    private GameObject _helper;

    /// <summary>
    /// Start adds every entry through AddItem, and weapon entries are then parented to their
    /// holsterLocation so they begin holstered.
    /// </summary>
    [Header("Inventory & Weapons")]
    /// <summary>
    /// character weapons AND inventory
    /// </summary>
    public List<CharacterItem> defaultItems;            // default inventory items used for character (make sure to add CharacterItems)
    
    /// <summary>
    /// Cached humanoid bones from Awake, each logged as a warning when missing. Another character's
    /// GetDragLimb reads leftHand when dragging this one.
    /// </summary>
    private Transform head;
    private Transform leftFoot;
    private Transform rightFoot;
    private Transform leftHand;
    private Transform rightHand;

    /// <summary>
    /// Wraps the inspector controller so clips named "custom" and "die" can be replaced at runtime
    /// by PlayCustomAnimation and DieWithAnimation.
    /// </summary>
    private AnimatorOverrideController overrideController;
    private bool playingCustomAnim = false;
    private bool playingDyingAnim = false;
    /// <summary>
    /// When true, IsReadyForOrder returns false, which makes MoveTo, TakeDown, Drag and TurnTo
    /// refuse new orders; running coroutines are not stopped by this flag alone.
    /// </summary>
    public bool blockOrders;                            // when true, this character will not get players orders from command center.
    /// <summary>
    /// _a, animator and anim all come from GetComponent&lt;Animator&gt;() on this object, so they
    /// refer to the same Animator.
    /// </summary>
    private Animator _a;
    /// <summary>
    /// Stays null while navigation is off. CanMove, IsMoving and the avoidance radius property
    /// check for that, while take down and drag use it directly.
    /// </summary>
    private NavMeshAgent _n;
    /// <summary>
    /// Looked up once in Awake. It receives the create, die and destroy messages, and the
    /// parameterless CanSee calls it without a null check, so that overload needs a GameManager in
    /// the scene.
    /// </summary>
    private GameManager _gm;
    private CharacterSounds _csnd;
    private Transform[] bones;

    /// <summary>
    /// gets/sets where we want to trace enemy from, in order to determine if we can see him or not
    /// </summary>
    public CanSeeTarget canSeeTarget;

    /// <summary>
    /// Custom bone (when canSeeTarget = CanSeeTarget.Custom)
    /// </summary>
    [HideConditional("canSeeTarget", (int)CanSeeTarget.Custom)]
    public Transform canSeeTargetObject;

    // optimize props
    [Header("Optimization")]
    [SerializeField]
	/// <summary>
    /// true (collision will be checked for all body parts), false (use body capsule collider only)
    /// </summary>
	private bool collidersEnabled=false;            

    /// <summary>
    /// When true, Awake disables both the full-body IK and the look-at IK after building them.
    /// </summary>
    [SerializeField]
    /// <summary>
    /// false (use full-body IK), true (disable IK)
    /// </summary>
    private bool disableIK=false;

    /// <summary>
    /// recorded baseOffset applied to the NavMeshAgent when it is created.
    /// </summary>
    private float navMeshBaseOffset;

    /// <summary>
    /// Each tree is started through StartBehavior, which skips null entries and sets the
    /// "m.character" variable before enabling the tree.
    /// </summary>
    [Header("Behaviors")]
    /// <summary>
    /// 캐릭터 GAMEOBJECT의 애니메이션 컨트롤 BehaviorTree
    /// </summary>
    public BehaviorDesigner.Runtime.BehaviorTree onInitialized = null;
    /// <summary>
    /// 캐릭터 GAMEOBJECT의 처분시의 BehaviorTree
    /// </summary>
    public BehaviorDesigner.Runtime.BehaviorTree onDie = null;
    /// <summary>
    /// 캐릭터 GAMEOBJECT의 래거돌 발동시의  BehaviorTree
    /// </summary>
    public BehaviorDesigner.Runtime.BehaviorTree onRagdoll = null;
    /// <summary>
    /// 캐릭터 GAMEOBJECT의 선택 처리
    /// </summary>
    public BehaviorDesigner.Runtime.BehaviorTree onSelectUI = null;
    /// <summary>
    /// 캐릭터 GAMEOBJECT의 선택 취소 처리
    /// </summary>
    public BehaviorDesigner.Runtime.BehaviorTree onDeselectUI = null;
    /// <summary>
    /// The field only carries the inspector button and comment attributes; the button calls
    /// editorCreateBehavior.
    /// </summary>
    [Button("Create Behavior", "editorCreateBehavior", true)]
    [Comment("CharacterControl Behaviors support specific runtime variables. Use button below to easily create Behaviors with the supported variables pre-configured.")]
    public bool dummyButton;
    
    /// <summary>
    /// where the character fell dead? (for use dead-body placements or help)
    /// </summary>
    private Transform posWhenDead;                          

    /// <summary>
    /// character firing status
    /// </summary>
    private bool _isFiring;                     
	
    /// <summary>
    /// 발사 시점의 샷거리
    /// </summary>
	private float _distanceAimFromShoulder;

    /// <summary>
    /// 총발사 대기 상황인지 체크하는 VALVE
    /// </summary>
    private int MUTEX=0;
    /// <summary>
    /// 무장 상태인지 확인
    /// </summary>
    private bool _isUsingWeapon;
    /// <summary>
    /// 무장 보류 상태인지 확인
    /// </summary>
    private bool _isUsingWeaponPending;      
    
    /// <summary>
    /// 에임 준비 상태인지 확인
    /// </summary>
    public bool _isAiming;
    /// <summary>
    /// 에임 대기 상태인지 확인
    /// </summary>
    public bool _isAimingPening;       
    
    /// <summary>
    /// 에임의 용법또는 대상 
    /// </summary>
    private Transform aimTarget;                                
    /// <summary>
    /// 에임 광역인지 토글
    /// </summary>
    public bool _aiming = false;
    /// <summary>
    /// 에임 끝났는지 토글
    /// </summary>
    public bool _EndAim = false;
    private bool _LateUpdateWeaponPos;
    /// <summary>
    /// Set by AimWeapon. The aim execute coroutine aims at its head, and _UseWeapon_EXECUTE passes
    /// its GameObject to the weapon when firing.
    /// </summary>
    private CharacterControl _aimAtCharacter;
    /// <summary>
    /// 무기 선택됐는지 토글 
    /// </summary>
    public bool _isSelectWeapon;
    /// <summary>
    /// 무기가 Pending 상태인지 토글
    /// </summary>
    public bool _isSelectWeaponPending;                      
    /// <summary>
    /// 선택된 무기인 CharacterItem
    /// </summary>
    public CharacterItem _selWeapon;                        
    /// <summary>
    /// Pending 무기 CharacterItem
    /// </summary>
    public CharacterItem _selWeaponPending;                 

    /// <summary>
    /// true (TAKE DOWN statue check TORUE )
    /// </summary>
    private bool _isTD;                                         
    /// <summary>
    /// true (TAKE DOWN Pending STATUE)
    /// </summary>
    private bool _isTDPending;

    /// <summary>
    /// CharacterControl의 다운 타겟
    /// </summary>
    private CharacterControl takeDownTarget;

    #region Dragging Variables

    /// <summary>
    /// true (CharacterControl is moving)
    /// </summary>
    private bool isMovingAssumption;
    /// <summary>
    /// Statement movement to this true
    /// </summary>
    private bool _isMovingPending;
    /// <summary>
    /// 캐릭터 이동 중인지 체크
    /// </summary>
    private bool _isDragging;
    /// <summary>
    /// 대기 이동 중인지 체크
    /// </summary>
    private bool _isDragPending;
    /// <summary>
    /// 드래핑 중일떄 체크
    /// </summary>
    private bool _keepDragging;
    /// <summary>
    /// 이동 대상 캐릭터
    /// </summary>
	private CharacterControl _drag_target;
    /// <summary>
    /// 이동 대상 RIDIBODY 컴포넌트
    /// </summary>
    private Rigidbody _rbDrag;

    #endregion

    public bool DEBUG_IS_C = false;

    /// <summary>
    /// User handles come from GetIkHandle and system handles from _SysTakeIkHandle. Each body part
    /// gets at most one of each kind, created lazily by _GetOrCreateHandle.
    /// </summary>
    private ikHandle _ikLeftHand, _ikRightHand, _ikLeftFoot, _ikRightFoot, _ikHead;
    private ikHandle _ikSysLeftHand, _ikSysRightHand, _ikSysLeftFoot, _ikSysRightFoot, _ikSysHead;

    /// <summary>
    /// While true, _UpdateStateTransitions does nothing and _WaitForAnimationComplete keeps
    /// waiting. Draw, holster, reload and the mode-based aim all set it around their animated
    /// parts.
    /// </summary>
    private bool _isCompletingAnimation;
    private bool _isMovingNoNav;

    /// <summary>
    /// 캐릭터 아이템 을 인덱스 관리
    /// </summary>
    Dictionary<string, CharacterItem> indexItems = new Dictionary<string, CharacterItem>();

    /// <summary>
    /// 캐릭터 아이템 리스트
    /// </summary>
    List<CharacterItem> allItems = new List<CharacterItem>();

    /// <summary>
    /// 무기 리스트
    /// </summary>
    List<CharacterItem> weaponItems = new List<CharacterItem>();

    /// <summary>
    /// 일반 아이템 리스트
    /// </summary>
    List<CharacterItem> genericItems = new List<CharacterItem>();

    /// <summary>
    /// 탄알 아이템 리스트
    /// </summary>
    List<CharacterItem> ammoItems = new List<CharacterItem>();

    #region Take Down
    /// <summary>
    /// CanTakeDown needs takeDownAttack on the attacker, takeDownVictim on a living target, and a
    /// distance of at most takeDownAttackDist between their roots.
    /// </summary>
    [Header("Take Downs")]
    /// <summary>
    /// is she able to initiate take down?
    /// </summary>
    public bool takeDownAttack = true;                      

    /// <summary>
    /// max distance to be allowed to take down player
    /// </summary>
    public float takeDownAttackDist = 5.0f;                 

    /// <summary>
    /// active if player supports bring down?
    /// </summary>
    public bool takeDownVictim = true;
    #endregion

    /// <summary>
    /// 캐릭터 충돌처리 리스트
    /// </summary>
    List<CharacterControl> characterCollisions = new List<CharacterControl>();
    /// <summary>
    /// true (Character is alive status)
    /// </summary>
    bool alive = true;

    #region Visibility

    /// <summary>
    /// CanSee accepts targets within half this angle on either side of the body's forward, so the
    /// default 110 allows up to 55 degrees off-axis, and only within viewDistance.
    /// </summary>
    [Header("Visibility")]
    /// <summary>
    /// the field of view angle (degrees, 1o rotation)
    /// </summary>
    public float fieldOfViewAngle = 110f;           

    /// <summary>
    /// maximum vision distance
    /// </summary>
    public float viewDistance = 100f;              

    #endregion

    /// <summary>
    /// Awake passes this to EnableNavigation. When false there is no NavMeshAgent, so MoveTo is
    /// refused and IsMoving always reports false.
    /// </summary>
    [SerializeField]
    /// <summary>
    /// true - uses built-in AI
    /// </summary>
    private bool navigation=true;                           

    /// <summary>
    /// Added to the target's head position in AlignmentGun. It is zero when the weapon aims at the
    /// head and lowered by 0.3 on y otherwise.
    /// </summary>
    private Vector3 aimOffset = new Vector3();

    // internal routine algorithm
    private Vector3 prevDestination = Vector3.zero;
    private Vector3 currentDestination = Vector3.zero;

    /// <summary>
    /// Reflects the current collidersEnabled, which setChildColliders overwrites. It therefore
    /// reads true while ragdolled and during a drag may read false.
    /// </summary>
    public bool complexCollidersEnabled {
        get {
            return collidersEnabled;
        }
    }

    public bool ikEnabled {
        get {
            return !disableIK;
        }
    }

    // Use this for initialization
    IEnumerator Start () {
        // add startup items
        foreach (CharacterItem ci in defaultItems) {
            // AddItem ignores null items, items without an id and duplicate ids. Each weapon is
            // then snapped to its holster at zero local position and rotation.
            AddItem(ci);
            if (ci.IsWeapon()) {
                weaponControlStartInit(ci);
            }
        }

        // Created at runtime as a child of the character; AlignmentGun reparents it during its
        // calculation and puts it back under this transform.
        _helper = new GameObject();
        _helper.name = "_helper";
        _helper.transform.parent = this.transform;

        // Waiting until the end of the first frame lets the Start methods of other objects in the
        // scene run before the initialization behavior begins.
        yield return new WaitForEndOfFrame();
        
        // initialize our AI!
        StartBehavior(onInitialized);
	}

    /// <summary>
    /// Order matters here: the full-body IK must exist before the look-at IK, whose spine list is
    /// copied from _ik.references.spine. Navigation, the override controller and physics state are
    /// set up before the create event is sent.
    /// </summary>
    private void Awake()
    {
        animator = GetComponent<Animator>();

        Animator anim = animator;

        _ik = this.gameObject.GetComponent<RootMotion.FinalIK.FullBodyBipedIK>();
        _ikLook = this.gameObject.GetComponent<RootMotion.FinalIK.LookAtIK>();

        // A FullBodyBipedIK added in the inspector is used as is; otherwise one is built from the
        // humanoid bone map, with fixTransforms off.
        if (_ik == null)
        {
            _ik = this.gameObject.AddComponent<RootMotion.FinalIK.FullBodyBipedIK>();
            _ik.fixTransforms = false;

            RootMotion.BipedReferences r = new RootMotion.BipedReferences();
            r.head = anim.GetBoneTransform(HumanBodyBones.Head);
            r.leftCalf = anim.GetBoneTransform(HumanBodyBones.LeftLowerLeg);
            r.leftFoot = anim.GetBoneTransform(HumanBodyBones.LeftFoot);
            r.leftForearm = anim.GetBoneTransform(HumanBodyBones.LeftLowerArm);
            r.leftHand = anim.GetBoneTransform(HumanBodyBones.LeftHand);
            r.leftThigh = anim.GetBoneTransform(HumanBodyBones.LeftUpperLeg);
            r.leftUpperArm = anim.GetBoneTransform(HumanBodyBones.LeftUpperArm);
            r.pelvis = anim.GetBoneTransform(HumanBodyBones.Hips);

            r.rightCalf = anim.GetBoneTransform(HumanBodyBones.RightLowerLeg);
            r.rightFoot = anim.GetBoneTransform(HumanBodyBones.RightFoot);
            r.rightForearm = anim.GetBoneTransform(HumanBodyBones.RightLowerArm);
            r.rightHand = anim.GetBoneTransform(HumanBodyBones.RightHand);
            r.rightThigh = anim.GetBoneTransform(HumanBodyBones.RightUpperLeg);
            r.rightUpperArm = anim.GetBoneTransform(HumanBodyBones.RightUpperArm);
            // The spine chain is found by walking child names from the Spine bone rather than from
            // the humanoid map; see FindSpineChain.
            r.spine = FindSpineChain(anim.GetBoneTransform(HumanBodyBones.Spine));
            r.root = this.transform;

            _ik.SetReferences(r, null);
        }
        // The hips move with the ragdoll while the root stays behind, so GetPosition reports this
        // bone's position after death.
        posWhenDead = anim.GetBoneTransform(HumanBodyBones.Hips);

        // A generated look-at solver turns the head fully and the spine at weight 0.2. Its
        // IKPositionWeight starts at 0, so it has no visible effect until a weight is raised.
        if (_ikLook == null)
        {
            _ikLook = this.gameObject.AddComponent<RootMotion.FinalIK.LookAtIK>();
            _ikLook.solver.bodyWeight = 0.2f;
            _ikLook.solver.headWeight = 1f;

            RootMotion.FinalIK.IKSolverLookAt.LookAtBone ikLookHead = new RootMotion.FinalIK.IKSolverLookAt.LookAtBone(anim.GetBoneTransform(HumanBodyBones.Head));
            RootMotion.FinalIK.IKSolverLookAt.LookAtBone[] ikLookSpine = new RootMotion.FinalIK.IKSolverLookAt.LookAtBone[_ik.references.spine.Length];
            for (int i = 0; i < _ik.references.spine.Length; i++)
            {
                ikLookSpine[i] = new RootMotion.FinalIK.IKSolverLookAt.LookAtBone(_ik.references.spine[i]);
            }
            _ikLook.solver.spine = ikLookSpine;
            _ikLook.solver.head = ikLookHead;
            _ikLook.solver.IKPositionWeight = 0f;
        }

        // Cleared first so EnableNavigation starts without a stale reference when navigation is
        // off.
        _n = null;
        EnableNavigation(navigation);

        _a=this.GetComponent<Animator>();
        // Root motion is off because the character is moved by the NavMeshAgent or by tweens, not
        // by animation clips.
        _a.applyRootMotion=false;

        // The override controller starts as a copy of the assigned controller and replaces it, so
        // OverrideAnimation and the custom/die clip swaps act on the live Animator.
        overrideController = new AnimatorOverrideController();
        overrideController.runtimeAnimatorController=_a.runtimeAnimatorController;
        _a.runtimeAnimatorController=overrideController;

        // The character starts animated: every rigidbody is kinematic, and child colliders follow
        // the collidersEnabled setting.
        setKinematic(true);
        setChildColliders(collidersEnabled);

        // build list of Transforms (to preserve original bind pose)
        Component[] comps = GetComponentsInChildren(typeof(Transform));
        // Every transform in the hierarchy, including the root, becomes a BodyPart. LateUpdate
        // later blends these from their stored ragdoll pose back to the animation.
        foreach (Component comp in comps)
        {
            // Add the Transform and its original position to the array, in the order the components are attached.
            BodyPart ba = new BodyPart();
            ba.transform = comp as Transform;
            bodyParts.Add(ba);
        }

        // Assigns the ragdoll region's anim field, which the ragdoll property and LateUpdate use.
        this.anim = GetComponent<Animator>();
        _csnd=this.GetComponent<CharacterSounds>();

        // key bone reference from animation rigging
        head=anim.GetBoneTransform(HumanBodyBones.Head);
        leftFoot = anim.GetBoneTransform(HumanBodyBones.LeftFoot);
        leftHand = anim.GetBoneTransform(HumanBodyBones.LeftHand);
        rightFoot = anim.GetBoneTransform(HumanBodyBones.RightFoot);
        rightHand = anim.GetBoneTransform(HumanBodyBones.RightHand);

        // For the Head setting, the head bone becomes the point other characters trace to in
        // CanSee.
        if (this.canSeeTarget == CanSeeTarget.Head)
        {
            this.canSeeTargetObject = head;
        }

        if (this.head == null)
        {
            Debug.LogWarning("No Character head set!");
        }

        if (leftFoot == null)
        {
            Debug.LogWarning("No Character left foot set!");
        }

        if (rightFoot == null)
        {
            Debug.LogWarning("No Character right foot set!");
        }

        if (leftHand == null)
        {
            Debug.LogWarning("No Character left hand set!");
        }

        if (rightHand == null)
        {
            Debug.LogWarning("No Character right hand set!");
        }

        // Tags are applied at startup as well as from the inspector callback, so runtime children
        // present in Awake get the tag too.
        OnChangeTag();

        // If using simple IK, disable full-body IK
        if (disableIK)
        {
            _ik.enabled = false;
            _ikLook.enabled = false;
        }

        // A missing GameManager leaves _gm null; the Fire*Event methods check for that.
        _gm = (GameManager)GameObject.FindObjectOfType(typeof(GameManager));

        FireCreateEvent();
    }

    /// <summary>
    /// Called by the ChangeCheckCallback attribute when typeTag changes, and from Awake. The
    /// "Player" and "NPC" tags must exist in the project's tag list, because Unity rejects
    /// undefined tags.
    /// </summary>
    void OnChangeTag()
    {
        // add tag recursively to all children
        if (this.typeTag == CharacterTypeTag.Player)
        {
            AddTagRecursively(this.transform, "Player");
        }
        else
        { // NPC
            AddTagRecursively(this.transform, "NPC");
        }
    }

    /// <summary>
    /// Builds the spine list from spineRoot down, taking at each level the first child whose name
    /// contains "spine" or "neck". For example, Spine, Spine1 and Neck give a 3-entry array in that
    /// order. It returns null when spineRoot is null.
    /// </summary>
    private Transform[] FindSpineChain(Transform spineRoot)
    {
        if (spineRoot == null)
        {
            return null;
        }

        List<Transform> boneChain = new List<Transform>();

        boneChain.Add(spineRoot);

        for (Transform s = this.FindSpineChild(spineRoot); s != null; s = this.FindSpineChild(s))
        {
            boneChain.Add(s);
        }

        // The list is copied into an array because BipedReferences.spine is a Transform array.
        Transform[] spineChain = new Transform[boneChain.Count];

        for (int i = 0; i < spineChain.Length; i++)
        {
            spineChain[i] = boneChain[i];
        }

        return spineChain;
    }

    /// <summary>
    /// The name test is case-insensitive through ToLower, and only the first matching child in
    /// sibling order is returned. null ends the chain in FindSpineChain.
    /// </summary>
    private Transform FindSpineChild(Transform parent)
    {
        int j = parent.childCount;
        for (int i = 0; i < j; i++)
        {
            string sNaming = parent.GetChild(i).gameObject.name.ToLower();
            if (sNaming.Contains("spine") || sNaming.Contains("neck"))
            {
                return parent.GetChild(i);
            }
        }

        return null;
    }

    /// <summary>
    /// recursive method to add tag to game object and all children
    /// </summary>
    protected void AddTagRecursively(Transform trans, string tag)
    {
        trans.gameObject.tag = tag;
        if (trans.GetChildCount() > 0)
        {
            // Recursion depth equals hierarchy depth, and every descendant is tagged, including
            // weapons parented under the character.
            foreach (Transform child in trans) {
                AddTagRecursively(child, tag);
            }
        }
    }

    /// <summary>
    /// Pending mode and stance requests are applied first. The "moving" bool is only written while
    /// the animator is enabled, since ragdolling disables it.
    /// </summary>
    void Update () {
		_UpdateStateTransitions();

        if (anim.enabled)
        {
            _a.SetBool("moving", IsMoving(false));
        }
    }

    public Vector3 GetPosition()
    {
        // Alive characters report their root; dead ones report posWhenDead, the hips bone set in
        // Awake.
        if (IsAlive())
        {
            return transform.position;
        }
        return posWhenDead.transform.position;
    }

    // Called when user selects the UI representing this character -- wired in as event from character UI
    void OnSelectUI()
    {
        StartBehavior(onSelectUI);
    }

    //Called when deselect character in UI (UIs do not raise events on deselect)  -- wired in as event from character UI
    void OnDeselectUI()
    {
        StartBehavior(onDeselectUI);
    }

    /// <summary>
    /// weaponItems.Count
    /// </summary>
    public int GetWeaponCount()
    {
        return weaponItems.Count;
    }

    /// <summary>
    /// weaponItems list ndx match return
    /// </summary>
    public CharacterItem GetWeaponItemAt(int ndx)
    {
        // The List indexer throws ArgumentOutOfRangeException for a bad index; WeaponDraw(int) and
        // CanSelectWeapon(int) check the range first.
        return weaponItems[ndx];
    }
    
    /// <summary>
    /// weaponItems list return
    /// </summary>
    public List<CharacterItem> GetWeaponItems()
    {
        // Returns the internal list itself, so changes by the caller bypass AddItem/DeleteItem and
        // desync indexItems.
        return weaponItems;
    }

    /// <summary>
    /// weaponItems.groups = filterGroup
    /// </summary>
    public List<CharacterItem> GetWeaponItems(string filterGroup)
    {
        // A null or empty group returns the internal list itself; any other group returns a new
        // filtered list.
        return FilterItems(weaponItems, filterGroup);
    }

    /// <summary>
    /// genericItems
    /// </summary>
    public List<CharacterItem> GetGenericItems()
    {
        return genericItems;
    }

    /// <summary>
    /// genericItems.groups == filterGroup
    /// </summary>
    public List<CharacterItem> GetGenericItems(string filterGroup)
    {
        return FilterItems(genericItems, filterGroup);
    }

    /// <summary>
    /// ammo item
    /// </summary>
    public List<CharacterItem> GetAmmoItems()
    {
        return ammoItems;
    }

    /// <summary>
    /// ammoItems.groups == filterGroup
    /// </summary>
    public List<CharacterItem> GetAmmoItems(string filterGroup)
    {
        return FilterItems(ammoItems, filterGroup);
    }

    /// <summary>
    /// Specific ammo item match
    /// </summary>
    public CharacterItem GetAmmoItemWithAmmoType(string ammoType)
    {
        // Returns the first ammo item, in the order added, whose ammoType matches exactly. A null
        // or empty type returns null.
        if (string.IsNullOrEmpty(ammoType))
        {
            return null;
        }

        foreach (CharacterItem item in this.ammoItems)
        {
            if (item.ammoType == ammoType)
            {
                return item;
            }
        }

        return null;
    }

    /// <summary>
    /// allItems
    /// all items
    /// </summary>
    public List<CharacterItem> GetItems()
    {
        return allItems;
    }

    /// <summary>
    /// item.group == filterGroup
    /// </summary>
    public List<CharacterItem> GetItems(string filterGroup)
    {
        return FilterItems(allItems, filterGroup);
    }

    /// <summary>
    /// when add item
    /// </summary>
    public void AddItem(CharacterItem item)
    {
        // An item goes into indexItems and allItems and then into one category list by its type. A
        // type other than the three handled cases is kept only in allItems and indexItems.
        if (item == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(item.id))
        {
            Debug.LogError("CharacterItem must have an id");
            return;
        }

        // Duplicate ids are dropped silently, so the first item added with an id wins, and
        // _OnChangeOwner is not sent again.
        if (HasItem(item.id))
        {
            return;
        }

        indexItems.Add(item.id, item);
        allItems.Add(item);

        switch (item.type)
        {
            case CharacterItem.CharacterItemType.Generic:
                genericItems.Add(item);
                break;
            case CharacterItem.CharacterItemType.AmmoPack:
                ammoItems.Add(item);
                break;
            case CharacterItem.CharacterItemType.Weapon:
                weaponItems.Add(item);
                break;
        }

        // Sent with Unity's default options, so the item's GameObject must have a receiver for
        // _OnChangeOwner or Unity logs an error.
        item.gameObject.SendMessage("_OnChangeOwner", this.gameObject);
    }

    /// <summary>
    /// when item delete
    /// </summary>
    public void DeleteItem(string id)
    {
        // An unknown id does nothing. For the drawn weapon, an unanimated holster coroutine is
        // started, and the item is then removed from the lists in the same call without waiting
        // for it.
        if (HasItem(id))
        {
            CharacterItem item = GetItem(id);

            switch (item.type)
            {
                case CharacterItem.CharacterItemType.Generic:
                    genericItems.Remove(item);
                    break;
                case CharacterItem.CharacterItemType.AmmoPack:
                    ammoItems.Remove(item);
                    break;
                case CharacterItem.CharacterItemType.Weapon:
                    if (_selWeapon == item)
                    {
                        WeaponHolster(false);
                    }

                    weaponItems.Remove(item);
                    break;
            }

            indexItems.Remove(id);
            allItems.Remove(item);

            // Like _OnChangeOwner, this message requires a receiver on the item.
            item.gameObject.SendMessage("_OnChangeOwnerClear");
        }
    }

    /// <summary>
    /// when has item
    /// </summary>
    public bool HasItem(string id)
    {
        // A null or empty id is never stored, because AddItem rejects it, so false is returned for
        // it.
        if (string.IsNullOrEmpty(id))
        {
            return false;
        }

        return indexItems.ContainsKey(id);
    }

    /// <summary>
    /// when has generic item
    /// </summary>
    public bool HasGenericItem(string id)
    {
        if (HasItem(id))
        {
            return GetItem(id).type == CharacterItem.CharacterItemType.Generic;
        }

        return false;
    }

    /// <summary>
    /// when has weapon item
    /// </summary>
    public bool HasWeaponItem(string id)
    {
        if (HasItem(id))
        {
            return GetItem(id).type == CharacterItem.CharacterItemType.Weapon;
        }

        return false;
    }

    /// <summary>
    /// when has ammo item
    /// </summary>
    public bool HasAmmoItem(string id)
    {
        if (HasItem(id))
        {
            return GetItem(id).type == CharacterItem.CharacterItemType.AmmoPack;
        }

        return false;
    }

    /// <summary>
    /// indexItems match
    /// </summary>
    public CharacterItem GetItem(string id)
    {
        // Throws KeyNotFoundException for an unknown id; every caller in this class checks HasItem
        // or HasWeaponItem first.
        return indexItems[id];
    }

    /// <summary>
    /// filter items to prtical item
    /// </summary>
    protected List<CharacterItem> FilterItems(List<CharacterItem> source, string filterGroup)
    {
        if (string.IsNullOrEmpty(filterGroup))
        {
            return source;
        }

        List<CharacterItem> output = new List<CharacterItem>();

        foreach (CharacterItem item in source)
        {
            if (item.group == filterGroup)
            {
                output.Add(item);
            }
        }

        return output;
    }

    /// <summary>
    /// Enable or  disable the NavMeshAgent (when false, the code must handle all movement because Unty does not do anything)
    /// </summary>
    public void EnableNavigation(bool enableNav)
    {
        // Reuses an existing agent. Only an agent created here gets radius 0.1, angular speed 260
        // and navMeshBaseOffset. Disabling turns the agent off and drops the reference, which is
        // what CanMove and IsMoving test.
        if (enableNav)
        {
            _n = this.gameObject.GetComponent<NavMeshAgent>();

            if (_n == null)
            {
                _n = this.gameObject.AddComponent<NavMeshAgent>();
                _n.radius = 0.1f;
                _n.angularSpeed = 260f;
                _n.baseOffset = navMeshBaseOffset;
            }

            _n.enabled = true;
        }
        else
        {
            if (_n)
            {
                _n.enabled = false;
            }
            _n = null;
        }
    }

    public float GetEffectiveHealth()
    {
        return health;
    }

    /// <summary>
    /// For example, armor 20 with armorBuff 0.85 gives 20 + 17 = 37.
    /// </summary>
    public float GetEffectiveArmor()
    {
        return armor + (armor * armorBuff);
    }

    /// <summary>
    /// Non-positive damage is ignored. Effective armor of 1 or less leaves damage unchanged. The
    /// result is truncated, not rounded: 50 damage against 30 armor removes 1 health. Death is not
    /// checked here.
    /// </summary>
    public void ApplyDamage(int damage)
    {
        if (damage <= 0)
        {
            return;
        }

        float effectiveArmor = GetEffectiveArmor();
        float effectiveDamage = damage;

        if (effectiveArmor > 1)
        { // otherwise do not apply armor
            effectiveDamage = effectiveDamage / effectiveArmor;
        }

        health -= (int)(effectiveDamage);
    }

    /// <summary>
    /// Any positive damage is applied and Die is then called, whatever health remains; zero or
    /// negative damage does nothing.
    /// </summary>
    void OnWeaponHit(int damage)
    {
        Debug.Log("~~OnWeaponHit~~ damage = " + damage);
        if (damage > 0)
        {
            ApplyDamage(damage);
            Die();
        }
    }

    /// <summary>
    /// 발사체 처리
    /// </summary>
    IEnumerator _FireWeaponAnimIK()
    {
        // _isFiring stops overlapping recoils. MUTEX stays raised for the whole kick so queued
        // START coroutines wait. Nothing moves unless the system right-hand handle already has
        // control, as it does while aiming.
        if (!_isFiring)
        {
            _isFiring = true;
            MUTEX++;

            ikHandle sHandR = _GetSysIkHandle(ikHandle.BodyPart.RightHand);
            if (sHandR.HasControl())
            {
                // aimTarget is cleared during the kick so the aim loop does not re-align the
                // weapon mid-recoil, and it is restored afterwards.
                Transform memTarget = aimTarget;

                aimTarget = null;

                // number tweaking on recoil
                float horz = _selWeapon.kickBackHorizontal;
                float vert = _selWeapon.kickBackVertial;

                if (horz > 0 || vert > 0)
                {
                    float tmKickback = 0.1f;

                    WeaponBase wBase = _selWeapon.weaponObject;
                    Vector3 orRotation = wBase.transform.eulerAngles;
                    Vector3 kbRotation = wBase.transform.eulerAngles;
                    Vector3 orPosition = wBase.transform.position;
                    Vector3 kbPosition = wBase.transform.position;

                    // The kick uses world axes, not weapon-local ones. With both kick values at 1,
                    // the weapon moves 0.2 back on world z, 0.1 up, pitches 45 degrees over 0.1 s,
                    // then returns over another 0.1 s.
                    kbPosition.z -= (0.2f * horz);
                    kbPosition.y += (0.1f * vert);
                    kbRotation.x -= (45 * vert);

                    wBase.transform.DOMove(kbPosition, tmKickback);
                    wBase.transform.DORotate(kbRotation, tmKickback);

                    yield return new WaitForSeconds(tmKickback);

                    wBase.transform.DOMove(orPosition, tmKickback);
                    wBase.transform.DORotate(orRotation, tmKickback);

                    yield return new WaitForSeconds(tmKickback + 0.01f);
                }

                aimTarget = memTarget;
            }

            _isFiring = false;
            MUTEX--;
        }
    }

    /// <summary>
    /// Moves the left hand to ammoLocation, back to the weapon, then releases it, each step taking
    /// a third of the reload time; a 1.5 s reload gives 0.5 s steps. Without ammoLocation or with a
    /// zero reload time, the hand is released at once.
    /// </summary>
    IEnumerator _ReloadWeaponAnimIK()
    {
        _isCompletingAnimation = true;

        ikHandle sHandL = _SysTakeIkHandle(ikHandle.BodyPart.LeftHand, true);
        if (sHandL.HasControl())
        {
            Transform ammoL = _selWeapon.ammoLocation;

            if (ammoL && _selWeapon.weaponObject.GetReloadTime() > 0)
            {
                float timeSlice = _selWeapon.weaponObject.GetReloadTime() / 3.0f;

                sHandL.transform.DOMove(ammoL.position, timeSlice);

                yield return new WaitForSeconds(timeSlice);

                sHandL.transform.DOMove(_selWeapon.weaponObject.transform.position, timeSlice);

                yield return new WaitForSeconds(timeSlice);

                sHandL.Release(timeSlice);

                yield return new WaitForSeconds(timeSlice);
            }
            else
            {
                sHandL.Release();
            }
        }
        _isCompletingAnimation = false;
    }

    /// <summary>
    /// 무장 대기
    /// </summary>
    IEnumerator _WaitForDraw()
    {
        // Runs before each draw: it waits for any animated action to finish, then holsters the
        // current weapon, so drawing never overlaps a weapon in hand.
        yield return StartCoroutine(_WaitForAnimationComplete());

        if (_selWeapon)
        {
            yield return StartCoroutine(_WeaponHolsterImpl(true));
        }
    }

    /// <summary>
    /// The right hand reaches the holster over half of holsterSpeed. _OnWeaponDraw is sent, the
    /// weapon is snapped to drawnLocation, and the hand is released over the other half. The
    /// coroutine waits until the handle reports no control.
    /// </summary>
    IEnumerator _WeaponDrawImpl(CharacterItem w)
    {
        // wait before drawing any weapon if holster in progress
        yield return StartCoroutine(_WaitForDraw());

        _isCompletingAnimation = true;

        Transform holster = w.holsterLocation;
        if (holster && w.holsterSpeed > 0)
        {
            ikHandle sHand = weaponControl_IK(ikHandle.BodyPart.RightHand);

            sHand.transform.DOMove(holster.position, w.holsterSpeed / 2);

            yield return new WaitForSeconds(w.holsterSpeed / 2);

            w.gameObject.SendMessage("_OnWeaponDraw");

            weaponControl_IKRelease(sHand, w, true);
            sHand.Release(w.holsterSpeed / 2);

            while (sHand.HasControl())
            {
                yield return new WaitForEndOfFrame();
            }
        }
        else
        {
            w.gameObject.SendMessage("_OnWeaponDraw");
        }

        this._selWeapon = w;
        // Fire and reload events drive the recoil and reload IK. They are unsubscribed on holster,
        // and removal with a new delegate works because C# delegates compare by target and method.
        _selWeapon.OnWeaponFire += new CharacterItem.CharacterItemEvent(this.onWeaponFire);
        _selWeapon.OnWeaponReload += new CharacterItem.CharacterItemWithParamEvent(this.onWeaponReload);

        // Custom weapons leave the animator bools alone so their own animation setup decides the
        // pose.
        if (w.weaponAnim != CharacterItem.WeaponAnim.Custom)
        {
            animator.SetBool("weapon", true);
            animator.SetBool("pistol", w.weaponAnim == CharacterItem.WeaponAnim.PistolIK);
            animator.SetBool("rifle", w.weaponAnim == CharacterItem.WeaponAnim.RifleIK);
            animator.SetBool("aim", false);
            animator.SetBool("shoot", false);
            animator.SetBool("reload", false);
        }

        _isCompletingAnimation = false;

        yield return new WaitForEndOfFrame();
    }

    public void WeaponDraw(int ndx)
    {
        // Out-of-range indexes are ignored instead of reaching the List indexer.
        if (ndx<0 || ndx>=weaponItems.Count)
        {
            return;
        }

        WeaponDraw(this.GetWeaponItemAt(ndx).id);
    }

    public void WeaponDraw(string id)
    {
        // already selected?
        if (_selWeapon != null && _selWeapon.id == id)
        {
            return;
        }

        if (HasWeaponItem(id))
        {
            StartCoroutine(_WeaponDrawImpl(GetItem(id)));
        }
    }

    public CharacterItem GetCurrentWeaponItem()
    {
        return this._selWeapon;
    }

    /// <summary>
    /// Holstering first leaves aim mode through the request path and waits until _RunAimIKImpl
    /// confirms None.
    /// </summary>
    IEnumerator _WaitForHolster()
    {
        yield return StartCoroutine(_WaitForAnimationComplete());

        if (_mode == CharacterMode.Aim)
        {
            _RequestMode(CharacterMode.None, null);
            
            // wait for mode transition
            while (_mode == CharacterMode.Aim)
            {
                yield return new WaitForEndOfFrame();
            }
        }
    }

    /// <summary>
    /// When animated and a holster exists, the hand is parented to the weapon, and the weapon is
    /// tweened to the holster over half of holsterSpeed before the hand is released over the other
    /// half.
    /// </summary>
    IEnumerator _WeaponHolsterImpl(bool animate)
    {
        if (_selWeapon)
        {
            // wait before holstering... holster may be called right after shot is fired (very minor)
            yield return StartCoroutine(_WaitForHolster());

            _isCompletingAnimation = true;

            _selWeapon.OnWeaponFire -= new CharacterItem.CharacterItemEvent(this.onWeaponFire);
            _selWeapon.OnWeaponReload -= new CharacterItem.CharacterItemWithParamEvent(this.onWeaponReload);

            Transform holster = _selWeapon.holsterLocation;
            if (animate && holster && _selWeapon.holsterSpeed > 0)
            {
                ikHandle sHand = weaponControl_IK(ikHandle.BodyPart.RightHand);

                // With the hand parented to the unparented weapon, the hand follows the weapon as
                // the weapon tweens into the holster.
                weaponControl_LinkHandToWeapon(sHand, _selWeapon);
                _selWeapon.weaponObject.transform.DOMove(holster.position, _selWeapon.holsterSpeed / 2);
            
                yield return new WaitForSeconds(_selWeapon.holsterSpeed / 2);

                _selWeapon.gameObject.SendMessage("_OnWeaponHolster");

                weaponControl_IKRelease(sHand, _selWeapon, false);

                sHand.Release(_selWeapon.holsterSpeed / 2);


                while (sHand.HasControl())
                {
                    yield return new WaitForEndOfFrame();
                }
            }
            else
            {
                _selWeapon.gameObject.SendMessage("_OnWeaponHolster");
            }

            // Clears the weapon pose bools, so the animator leaves the weapon layer after a
            // holster.
            animator.SetBool("weapon", false);
            animator.SetBool("pistol", false);
            animator.SetBool("aim", false);
            animator.SetBool("shoot", false);
            animator.SetBool("reload", false);

            this._selWeapon = null;

            _isCompletingAnimation = false;

            yield return new WaitForEndOfFrame();
        }
    }

    public void WeaponHolster(bool allowAnimation=true)
    {
        StartCoroutine(_WeaponHolsterImpl(allowAnimation));
    }

    public Transform GetHeadTransform()
    {
        return animator.GetBoneTransform(HumanBodyBones.Head);
    }

    bool IsInAngleOfView(Vector3 pos)
    {
        return true;
    }

    IEnumerator Test()
    {
        yield return new WaitForEndOfFrame();

        WeaponBase wBase = _selWeapon.weaponObject;
        wBase.transform.parent = null;

        ikHandle sHandL = _SysTakeIkHandle(ikHandle.BodyPart.LeftHand, true);
        ikHandle sHandR = _SysTakeIkHandle(ikHandle.BodyPart.RightHand, true);
    }

    /// <summary>
    /// Mode-driven aim, started by _ValidateAimStart. It confirms Aim before its first yield, so
    /// the next Update sees _modeR equal to _mode and does not start it again. It then tracks the
    /// target until _EndAim is set.
    /// </summary>
    IEnumerator _RunAimIKImpl()
    {
        _isCompletingAnimation = true;
        _ConfirmMode(CharacterMode.Aim);

        _EndAim = false;

        // aim gun
        if (GetCurrentWeaponItem())
        {
            // For two-handed weapons, the left-hand system handle is parented to the weapon so it
            // follows every weapon tween.
            bool isTwoHandedWeaponType = _selWeapon.isAimDoubleHanded;

            this._aiming = true;
            aimTarget = null;

            yield return new WaitForEndOfFrame();

            // if aiming at something (head can only be targetted)
            ikHandle sHead = null;
            if (_modeR_target)
            {
                aimTarget = _modeR_target.GetHeadTransform();
                aimOffset = Vector3.zero;
                // Head aim keeps the offset at zero; any other setting aims 0.3 below the target's
                // head.
                if (_selWeapon.defaultCharacterAim == CharacterItem.WeaponCharacterAim.Head)
                {
                }
                else
                {
                    aimOffset.y -= 0.3f;
                }
                // The look-at handle starts on the target with zero weight, and _EaseInHead raises
                // it so the head turns smoothly.
                sHead = _SysTakeIkHandle(ikHandle.BodyPart.HeadLookAt, true);
                sHead.transform.position = aimTarget.position;

                sHead.SetWeights(0f, 0f);

                StartCoroutine(_EaseInHead(sHead));
            }

            float aimToSpeed = 0.3f;
            WeaponBase wBase = _selWeapon.weaponObject;

            // Horizontal reach from the right shoulder to the weapon, with heights zeroed. A
            // shoulder at (0,1.4,0) and a weapon at (0.3,1.2,0.4) give 0.5. AlignmentGun places
            // the aimed weapon at this same reach.
            Vector3 p1 = animator.GetBoneTransform(HumanBodyBones.RightUpperArm).position;
            p1.y = 0;
            Vector3 p2 = wBase.transform.position;
            p2.y = 0;

            _distanceAimFromShoulder = Vector3.Distance(p1, p2);

            ikHandle sHandR = weaponControl_IK(ikHandle.BodyPart.RightHand);
            ikHandle sHandL = null;
            if (isTwoHandedWeaponType)
            {
                sHandL = _SysTakeIkHandle(ikHandle.BodyPart.LeftHand, true);
                sHandL.transform.parent = _selWeapon.weaponObject.transform;
            }
            weaponControl_LinkHandToWeapon(sHandR, _selWeapon);
            AlignmentGun(_selWeapon, aimTarget);

            // The weapon is tweened onto the helper pose computed by AlignmentGun over 0.3 s.
            wBase.transform.DOMove(_helper.transform.position, aimToSpeed);
            wBase.transform.DORotate(_helper.transform.eulerAngles, aimToSpeed);
            
            yield return new WaitForSeconds(aimToSpeed);
  
            // Clearing the flag lets Update process the None request that ends this aim. While it
            // was set, no other transition could start.
            _isCompletingAnimation = false;
            Vector3 memTarget = Vector3.zero;
            if (aimTarget)
            {
                memTarget = aimTarget.position;
            }
            // aimTarget is only non-null when sHead was taken, because both come from
            // _modeR_target, so the head handle is safe to move here.
            while (!_EndAim)
            {
                if (aimTarget)
                {
                    sHead.transform.position = aimTarget.position;
                    // Targets moving less than 0.03 units are ignored. Larger moves re-run
                    // AlignmentGun and a 0.1 s tween before the stored position is refreshed.
                    if (Vector3.Distance(memTarget, aimTarget.position) > 0.03f)
                    {
                        AlignmentGun(_selWeapon, aimTarget);
                        wBase.transform.DOMove(_helper.transform.position, 0.1f);
                        wBase.transform.DORotate(_helper.transform.eulerAngles, 0.1f);
                        yield return new WaitForSeconds(0.1f);
                        if (aimTarget != null)
                        {
                            memTarget = aimTarget.position;
                        }
                    }
                }
                yield return new WaitForEndOfFrame();
            }

            // Teardown blocks other transitions while the weapon returns to drawnLocation, the
            // hands release over 0.3 s and the head over 0.15 s.
            _isCompletingAnimation = true;

            weaponControl_IKRelease(sHandR, _selWeapon, true);
            sHandR.Release(aimToSpeed);
            if (sHead)
            {
                sHead.Release(aimToSpeed / 2);
            }

            if (isTwoHandedWeaponType)
            {
                sHandL.transform.parent = null;
                sHandL.Release(aimToSpeed);
            }            

            yield return new WaitForSeconds(aimToSpeed);

            animator.SetBool("aim", false);

            _isCompletingAnimation = false;
            // Confirming None makes _mode match the request from WeaponAimEnd, which ends the
            // transition.
            _ConfirmMode(CharacterMode.None);
        
            this._aiming = false;
            _EndAim = false;
        }

        _isCompletingAnimation = false;
    }

    /// <summary>
    /// Always waits at least one frame, then keeps waiting while any EXECUTE coroutine or recoil
    /// holds MUTEX above zero.
    /// </summary>
    IEnumerator _WaitMutex()
    {
        yield return new WaitForEndOfFrame();
        while (MUTEX > 0)
        {
            Debug.Log("S: Waiting for MUTEX [" + MUTEX + "]");
            yield return new WaitForEndOfFrame();
        }
    }

    /*************** APIs - USE WEAPON ***************/

    public void UseWeapon()
    {
        // Only accepted while aiming with a weapon whose IsReadyForUse returns true. The pending
        // flag is set before the coroutine waits on MUTEX.
        if (CanUseWeapon())
        {
            _isUsingWeaponPending = true;
            StartCoroutine(_UseWeapon_START());
        }
    }

    public bool CanUseWeapon()
    {
        if (IsAimingWeapon())
        {
            return _selWeapon.IsReadyForUse();
        }
        return false;
    }

    /// <summary>
    /// With orPending, a use still waiting in _UseWeapon_START counts as using.
    /// </summary>
    public bool IsUsingWeapon(bool orPending=false)
    {
        if (orPending)
        {
            if (_isUsingWeaponPending)
            {
                return true;
            }
        }
        return _isUsingWeapon;
    }

    public bool IsUsingWeaponPending()
    {
        return _isUsingWeaponPending;
    }

    public void StopUsingWeapon()
    {
        StartCoroutine(_UseWeapon_END());
    }

    IEnumerator _UseWeapon_START()
    {
        yield return StartCoroutine(_WaitMutex());
        StartCoroutine(_UseWeapon_EXECUTE());
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Clearing _isUsingWeapon makes the loop in _UseWeapon_EXECUTE call StopUse on its next frame.
    /// </summary>
    IEnumerator _UseWeapon_END()
    {
        _isUsingWeaponPending = false;
        _isUsingWeapon = false;
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Holds MUTEX while the weapon reports IsInUse, so aim-end and holster wait for the shot to
    /// finish. Without an aim character, no shot is made, but both flags are still cleared.
    /// </summary>
    IEnumerator _UseWeapon_EXECUTE()
    {
        if (IsAimingWeapon())
        {
            _isUsingWeapon=true;
            _isUsingWeaponPending = false;
            MUTEX++;

            if (_aimAtCharacter != null)
            {
                _selWeapon.UseItem(_aimAtCharacter.gameObject, Vector3.zero);

                while (_selWeapon.IsInUse())
                {
                    if (!_isUsingWeapon)
                    {
                        _selWeapon.StopUse();
                    }
                    yield return new WaitForEndOfFrame();
                }
            }

            MUTEX--;
        }

        _isUsingWeapon = false;
        _isUsingWeaponPending = false;
    }

    /*************** APIs - AIM WEAPON ***************/

    public void AimWeapon(CharacterControl aimAt)
    {
        // Ignored while already aiming or while an aim is pending, so a second call cannot
        // retarget an aim in progress.
        if (IsAimingWeapon(true))
        {
            return;
        }

        if (CanAimWeapon(aimAt))
        {
            _isAimingPening = true;
            _aimAtCharacter = aimAt;
            StartCoroutine(_AimWeapon_START());
        }
    }

    /// <summary>
    /// Only requires a selected weapon; aimAt is not checked, and a weapon still being selected
    /// does not count.
    /// </summary>
    public bool CanAimWeapon(CharacterControl aimAt)
    {
        if (IsWeaponSelected())
        {
            return true;
        }

        return false;
    }

    /// <param name="orPending">값이 true는 조준중(IsAimingWeapon()) 인 것과 조준 대기중(IsAimingWeaponPending())을 확인한다.</param>
    public bool IsAimingWeapon(bool orPending=false)
    {
        if (orPending)
        {
            if (_isAimingPening)
            {
                return true;
            }
        }
        return _isAiming;
    }

    public bool IsAimingWeaponPending()
    {
        return _isAimingPening;
    }

    public bool IsAimingWeaponAt(CharacterControl target)
    {
        if (IsAimingWeapon())
        {
            return (_aimAtCharacter == target);
        }
        return false;
    }

    public void StopAimWeapon()
    {
        StartCoroutine(_AimWeapon_END());
    }

    private void _BeginAimIK()
    {
        StartCoroutine(_AimWeapon_EXECUTE());
    }

    /// <summary>
    /// An active or pending drag is ended first. The aim bool is set after MUTEX clears, and the IK
    /// starts one frame later.
    /// </summary>
    IEnumerator _AimWeapon_START()
    {
        if (IsDragging(true))
        {
            yield return StartCoroutine(_Drag_END());
        }

        yield return StartCoroutine(_WaitMutex());
        
        animator.SetBool("aim", true);

        yield return new WaitForEndOfFrame();
        _BeginAimIK();
    }

    /// <summary>
    /// Sets _EndAim and waits until _AimWeapon_EXECUTE has lowered the weapon and cleared both aim
    /// flags.
    /// </summary>
    IEnumerator _AimWeapon_END()
    {
        if (IsAimingWeapon(true))
        {
            _EndAim = true;
            aimTarget = null;

            while (IsAimingWeapon(true))
            {
                yield return new WaitForEndOfFrame();
            }
        }
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// MUTEX is held while raising and while lowering, but released during the hold. That lets
    /// UseWeapon, which needs _isAiming, run its own MUTEX-guarded shot in between.
    /// </summary>
    IEnumerator _AimWeapon_EXECUTE()
    {
        MUTEX++;
        _EndAim = false;

        bool isTwoHandedWeaponType = _selWeapon.isAimDoubleHanded;

        this._aiming = true;
        aimTarget = null;

        yield return new WaitForEndOfFrame();

        // if aiming at something (head can only be targetted)
        ikHandle sHead = null;
        if (_aimAtCharacter)
        {
            aimTarget = _aimAtCharacter.GetHeadTransform();
            aimOffset = Vector3.zero;
            if (_selWeapon.defaultCharacterAim == CharacterItem.WeaponCharacterAim.Head)
            {
            }
            else
            {
                aimOffset.y -= 0.3f;
            }
            sHead = _SysTakeIkHandle(ikHandle.BodyPart.HeadLookAt, true);
            sHead.transform.position = aimTarget.position;
            sHead.SetWeights(0, 0);

            StartCoroutine(_EaseInHead(sHead));
        }

        float aimToSpeed = 0.3f;
        WeaponBase wBase = _selWeapon.weaponObject;

        Vector3 p1 = animator.GetBoneTransform(HumanBodyBones.RightUpperArm).position;
        p1.y = 0;
        Vector3 p2 = wBase.transform.position;
        p2.y = 0;

        _distanceAimFromShoulder = Vector3.Distance(p1, p2);

        ikHandle sHandR = weaponControl_IK(ikHandle.BodyPart.RightHand);
        ikHandle sHandL = null;
        if (isTwoHandedWeaponType)
        {
            sHandL = _SysTakeIkHandle(ikHandle.BodyPart.LeftHand, true);
            sHandL.transform.parent = _selWeapon.weaponObject.transform;
        }
        weaponControl_LinkHandToWeapon(sHandR, _selWeapon);
        AlignmentGun(_selWeapon, aimTarget);
 
        wBase.transform.DOMove(_helper.transform.position, aimToSpeed);
        wBase.transform.DORotate(_helper.transform.eulerAngles, aimToSpeed);


        yield return new WaitForSeconds(aimToSpeed);

        _isAiming = true;
        _isAimingPening = false;

        MUTEX--;
        Vector3 memTarget = Vector3.zero;
        if (aimTarget)
        {
            memTarget = aimTarget.position;
        }
        while (!_EndAim)
        {
            if (aimTarget)
            {
                // Unlike the mode-based aim, this loop turns the whole character to face the
                // target every frame.
                this.transform.LookAt(aimTarget.transform.position);

                sHead.transform.position = aimTarget.position;
                if (Vector3.Distance(memTarget, aimTarget.position) > 0.03f)
                {
                    AlignmentGun(_selWeapon, aimTarget);
                    wBase.transform.DOMove(_helper.transform.position, 0.1f);
                    wBase.transform.DORotate(_helper.transform.eulerAngles, 0.1f);
                    yield return new WaitForSeconds(0.1f);
                    if (aimTarget != null)
                    {
                        memTarget = aimTarget.position;
                    }
                }
            }
            yield return new WaitForEndOfFrame();
        }

        // Waits for any shot in progress to finish before lowering, then holds MUTEX until the
        // weapon is back in drawnLocation.
        yield return StartCoroutine(_WaitMutex());
        MUTEX++;

        weaponControl_IKRelease(sHandR, _selWeapon, true);
        sHandR.Release(aimToSpeed);
        if (sHead)
        {
            sHead.Release(aimToSpeed/2);
        }

        if (isTwoHandedWeaponType)
        {
            sHandL.transform.parent = null;
            sHandL.Release(aimToSpeed);       

        }

        yield return new WaitForSeconds( aimToSpeed );

        animator.SetBool("aim", false);

        MUTEX--;
        _aiming = false;
        _EndAim = false;

        _isAiming = false;
        _isAimingPening = false;

        yield return new WaitForEndOfFrame();
    }

    #region IK/Aim methods

    /// <summary>
    /// Puts the weapon at its holster with zero local position and rotation; Start applies this to
    /// every default weapon.
    /// </summary>
    private void weaponControlStartInit(CharacterItem w)
    {
        w.weaponObject.transform.parent = w.holsterLocation;
        w.weaponObject.transform.localPosition = Vector3.zero;
        w.weaponObject.transform.localEulerAngles = Vector3.zero;
    }

    /// <summary>
    /// Takes the system handle for the part with rotation weight 1, the default of
    /// _SysTakeIkHandle.
    /// </summary>
    private ikHandle weaponControl_IK(ikHandle.BodyPart part)
    {
        this._LateUpdateWeaponPos = false;
        return _SysTakeIkHandle(part);
    }

    /// <summary>
    /// Unparenting keeps the weapon's world pose while detaching it from the body. Parenting the
    /// hand to the weapon makes the hand follow later weapon tweens.
    /// </summary>
    private void weaponControl_LinkHandToWeapon(ikHandle h, CharacterItem w)
    {
        WeaponBase wBase = w.weaponObject;

        wBase.transform.parent = null;
        h.transform.parent = wBase.transform;
    }

    /// <summary>
    /// With weaponInHand the weapon snaps to drawnLocation, otherwise to holsterLocation, at zero
    /// local pose in both cases. The hand handle is always unparented first.
    /// </summary>
    private void weaponControl_IKRelease(ikHandle h, CharacterItem w, bool weaponInHand=true)
    {
        if (weaponInHand)
        {
            this._LateUpdateWeaponPos = false;
            h.transform.parent = null;

            w.weaponObject.transform.parent = w.drawnLocation;
            w.weaponObject.transform.localPosition = Vector3.zero;
            w.weaponObject.transform.localEulerAngles = Vector3.zero;
        }
        else
        {
            h.transform.parent = null;

            w.weaponObject.transform.parent = w.holsterLocation;
            w.weaponObject.transform.localPosition = Vector3.zero;
            w.weaponObject.transform.localEulerAngles = Vector3.zero;
        }
    }

    /// <summary>
    /// Builds the aimed weapon pose on _helper. It starts at the right shoulder at weapon height,
    /// faces the target horizontally, steps forward by _distanceAimFromShoulder, then pitches
    /// toward the real target point. Shoulder (0,1.4,0), weapon height 1.2, target (0,1.6,10) and
    /// reach 0.5 give (0,1.2,0.5) facing (0,1.6,10).
    /// </summary>
    private void AlignmentGun(CharacterItem wi, Transform tg)
    {
        Transform tw = wi.weaponObject.transform;

        // basic align position
        if (tg == null)
        {
            // With no target the helper copies the weapon's own pose, so the following tween
            // leaves the weapon where it is.
            _helper.transform.position = tw.position;
            _helper.transform.rotation = tw.rotation;  
            return;
        }

        Transform tr = animator.GetBoneTransform(HumanBodyBones.RightUpperArm);
        float cz = this.transform.position.z;
        Vector3 v;

        _helper.transform.parent = null;

        _helper.transform.position = tr.position;
        v = _helper.transform.position;
        v.y = tw.position.y;
        _helper.transform.position = v;

        v = tg.transform.position + aimOffset;
        v.y = tw.position.y;
        _helper.transform.LookAt(v);

        _helper.transform.Translate(0, 0, _distanceAimFromShoulder);
        v = _helper.transform.position;
        v.y = tw.position.y;
        _helper.transform.position = v;

        _helper.transform.LookAt(tg.transform.position + aimOffset);

        // Reparenting to the character keeps the helper moving with the body between alignments.
        _helper.transform.parent = this.transform;
    }

    /// <summary>
    /// Raises the head weight by 0.2 every 0.05 s, reaching 1 after five steps (about 0.25 s). It
    /// stops early when the aim ends, and the final check sets exactly 1 if the float sum
    /// overshoots.
    /// </summary>
    private IEnumerator _EaseInHead(ikHandle head)
    {
        float cur_weight = 0f;
        while (!_EndAim && cur_weight < 1)
        {
            cur_weight += 0.2f;
            head.SetWeights(cur_weight, 0);
            yield return new WaitForSeconds(0.05f);
        }
        if (cur_weight > 1)
        {
            head.SetWeights(1f, 0);    
        }
    }

    #endregion

    /*************** APIs - SELECT WEAPON ***************/

    public void SelectWeapon(int index)
    {
        // Stores the weapon to select and starts selection only for an index inside weaponItems.
        if (CanSelectWeapon(index))
        {
            _isSelectWeaponPending = true;
            _selWeaponPending = GetWeaponItemAt(index);
            StartCoroutine(_SelectWeapon_START());
        }
    }

    public void SelectWeapon(string id)
    {
        if (CanSelectWeapon(id))
        {
            _isSelectWeaponPending = true;
            _selWeaponPending = GetItem(id);
            StartCoroutine(_SelectWeapon_START());
        }
    }

    public bool CanSelectWeapon(int index)
    {
        if (index<0 || index>=weaponItems.Count)
        {
            return false;
        }
        return true;
    }

    public bool CanSelectWeapon(string id)
    {
        return HasWeaponItem(id);
    }

    /// <summary>
    /// With orPending, a selection waiting for MUTEX counts as selecting.
    /// </summary>
    public bool IsSelectingWeapon(bool orPending = false)
    {
        if (orPending)
        {
            if (_isSelectWeaponPending)
            {
                return true;
            }
        }
        return _isSelectWeapon;
    }

    public bool IsSelectingWeaponPending()
    {
        return _isSelectWeaponPending;
    }

    /// <summary>
    /// Uses GetSelectedWeapon, which returns null during a pending or running selection, so a
    /// weapon mid-draw does not count as selected.
    /// </summary>
    public bool IsWeaponSelected()
    {
        return (GetSelectedWeapon()!=null);
    }

    public bool IsWeaponSelected(string id)
    {
        if (IsWeaponSelected())
        {
            return _selWeapon.id == id;
        }
        return false;
    }

    public bool IsWeaponSelected(int index)
    {
        if (IsWeaponSelected())
        {
            if (index >= 0 && index < weaponItems.Count)
            {
                return _selWeapon.id == weaponItems[index].id;
            }
        }
        return false;
    }

    public void HolsterWeapon()
    {
        StopSelectWeapon();
    }

    public void StopSelectWeapon()
    {
        StartCoroutine(_SelectWeapon_END());
    } 

    /// <summary>
    /// Returns null while selecting, even though _SelectWeapon_EXECUTE sets _selWeapon at its
    /// start.
    /// </summary>
    public CharacterItem GetSelectedWeapon()
    {
        if (IsSelectingWeapon(true))
        {
            return null;
        }
        return _selWeapon;
    }

    /// <summary>
    /// Ends any drag and holsters the current weapon. Holstering clears the pending flag, so it is
    /// set again before waiting on MUTEX and starting the draw.
    /// </summary>
    IEnumerator _SelectWeapon_START()
    {
        if (IsDragging(true))
        {
            yield return StartCoroutine(_Drag_END());
        }

        if (_selWeapon != null)
        {
            yield return StartCoroutine(_SelectWeapon_END());
            _isSelectWeaponPending = true;
        }

        yield return StartCoroutine(_WaitMutex());

        _isSelectWeapon = true;
        StartCoroutine(_SelectWeapon_EXECUTE());

        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Waits for MUTEX and stops any aim before holstering. MUTEX is held during the holster
    /// animation so other START coroutines queue behind it.
    /// </summary>
    IEnumerator _SelectWeapon_END()
    {
        if (_selWeapon)
        {
            yield return StartCoroutine(_WaitMutex());
            
            // if aiming while try to select new weapon, must stop aim first.
            if (IsAimingWeapon(true))
            {
                StopAimWeapon();
                while (IsAimingWeapon(true))
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            MUTEX++;

            _selWeapon.OnWeaponFire -= new CharacterItem.CharacterItemEvent(this.onWeaponFire);
            _selWeapon.OnWeaponReload -= new CharacterItem.CharacterItemWithParamEvent(this.onWeaponReload);

            Transform holster = _selWeapon.holsterLocation;
            if (holster && _selWeapon.holsterSpeed>0)
            {
                ikHandle sHand = weaponControl_IK(ikHandle.BodyPart.RightHand);
               
                weaponControl_LinkHandToWeapon(sHand, _selWeapon);
                _selWeapon.weaponObject.transform.DOMove(holster.position, _selWeapon.holsterSpeed / 2);

                yield return new WaitForSeconds(_selWeapon.holsterSpeed / 2);

                _selWeapon.gameObject.SendMessage("_OnWeaponHolster");

                weaponControl_IKRelease(sHand, _selWeapon, false);
                sHand.Release(_selWeapon.holsterSpeed / 2);


                while (sHand.HasControl())
                {
                    yield return new WaitForEndOfFrame();
                }
            }
            else
            {
                _selWeapon.gameObject.SendMessage("_OnWeaponHolster");
            }

            animator.SetBool("weapon", false);
            animator.SetBool("pistol", false);
            animator.SetBool("aim", false);
            animator.SetBool("shoot", false);
            animator.SetBool("reload", false);

            this._selWeapon = null;
            _isSelectWeapon = false;

            _isSelectWeaponPending = false;

            MUTEX--;
        }

        yield return new WaitForEndOfFrame();
    }    

    /// <summary>
    /// _selWeapon is set before the draw animation, while the pending flags keep GetSelectedWeapon
    /// returning null until the weapon is in hand and events are subscribed.
    /// </summary>
    IEnumerator _SelectWeapon_EXECUTE()
    {
        MUTEX++;

        CharacterItem w = _selWeaponPending;
        this._selWeapon = _selWeaponPending;

        Transform holster = w.holsterLocation;

        if (holster && w.holsterSpeed > 0)
        {
            ikHandle sHand = weaponControl_IK(ikHandle.BodyPart.RightHand);
            
            sHand.transform.DOMove(holster.position, w.holsterSpeed / 2);

            yield return new WaitForSeconds(w.holsterSpeed / 2);

            w.gameObject.SendMessage("_OnWeaponDraw");

            weaponControl_IKRelease(sHand, w, true);
            sHand.Release(w.holsterSpeed / 2);


            while (sHand.HasControl())
            {
                yield return new WaitForEndOfFrame();
            }
        }
        else
        {
            w.gameObject.SendMessage("_OnWeaponDraw");
        }

        _selWeapon.OnWeaponFire += new CharacterItem.CharacterItemEvent(this.onWeaponFire);
        _selWeapon.OnWeaponReload += new CharacterItem.CharacterItemWithParamEvent(this.onWeaponReload);

        if (w.weaponAnim != CharacterItem.WeaponAnim.Custom)
        {
            animator.SetBool("weapon", true);
            animator.SetBool("pistol", w.weaponAnim == CharacterItem.WeaponAnim.PistolIK);
            animator.SetBool("rifle", w.weaponAnim == CharacterItem.WeaponAnim.RifleIK);
            animator.SetBool("aim", false);
            animator.SetBool("shoot", false);
            animator.SetBool("reload", false);
        }

        MUTEX--;
        _isSelectWeapon = false;

        _isSelectWeaponPending = false;
            
        yield return new WaitForEndOfFrame();
    }

    #region Take Down

    /// <summary>
    /// Take Down action
    /// </summary>
    public void TakeDown(CharacterControl target)
    {
        // Orders are only taken when CanTakeDown passes, which includes range and the target's
        // state.
        if (CanTakeDown(target))
        {
            takeDownTarget = target;
            _isTDPending = true;
            StartCoroutine(_TakeDown_START());
        }
    }

    public bool IsTakingDown(bool orPending = false)
    {
        if (orPending)
        {
            if (_isTDPending)
            {
                return true;
            }
        }
        return _isTD;
    }

    public bool IsTakeDownPending()
    {
        return _isTDPending;
    }

    /// <summary>
    /// stop take down
    /// </summary>
    public void StopTakeDown()
    {
        StartCoroutine(_TakeDown_END());
    }


    /// <summary>
    /// if take down enabled we return true (take down enable )
    /// </summary>
    public bool CanTakeDown(CharacterControl target)
    {
        // Distance is measured between the two root transforms; with the default 5.0, a target 4.9
        // units away qualifies and one 5.1 away does not.
        bool 	can_td=false;

        if ( IsReadyForOrder() && takeDownAttack && target!=null && target.IsAlive() && target.takeDownVictim )
        {
            float 	distance=Vector3.Distance( target.transform.position, this.transform.position );
            if ( distance<=takeDownAttackDist )
            {
                can_td=true;
            }
        }

        return can_td;
    }

    /// <summary>
    /// return char control takedown
    /// </summary>
    public CharacterControl GetTakeDownTarget() {
        return this.takeDownTarget;
    }

    /// <summary>
    /// take down start
    /// </summary>
    IEnumerator _TakeDown_START()
    {
        if (IsDragging(true))
        {
            yield return StartCoroutine(_Drag_END());
        }

        yield return StartCoroutine(_WaitMutex());

        _isTD = true;
        _isTDPending = false;
        // Started by name so _TakeDown_END can cancel it with StopCoroutine by the same name.
        StartCoroutine("_TakeDown_EXECUTE");

        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// take down end
    /// </summary>
    IEnumerator _TakeDown_END()
    {
        // Stops the loop and clears the agent's path, leaving the character where it stands.
        StopCoroutine("_TakeDown_EXECUTE");

        if (_n != null)
        {
            _n.ResetPath();
        }

        _isTD = false;
        _isTDPending = false;
        takeDownTarget = null;

        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Each frame it chases the target, re-checks CanTakeDown, and finishes on contact. It gives up
    /// when the target leaves range, dies or becomes invalid, or when the character stops moving
    /// without touching it.
    /// </summary>
    IEnumerator _TakeDown_EXECUTE()
    {
        Transform t = takeDownTarget.transform;

        // attempt to line up to location (alternatively, we can see-up a char control (AddChildCollider))
        bool liningUp = true;
        Vector3 lineUpPos = this.transform.position;
        while (liningUp)
        {
            // Unity's Vector3 != compares approximately, so MoveTo is re-issued only when the
            // target has really moved.
            if (lineUpPos != t.position)
            {
                MoveTo(t.position);
                lineUpPos = t.position;
            }

            if (!CanTakeDown(takeDownTarget))
            {
                break;
            }

            // Contact comes from characterCollisions, which the trigger callbacks fill only for
            // colliders on the other character's root object.
            if (IsColliding(takeDownTarget))
            {
                _n.ResetPath();

                // face and actually take down!
                this.transform.LookAt(takeDownTarget.transform.position);
                // The victim's hard orders are cancelled before the animation plays and Die
                // ragdolls it.
                takeDownTarget.OrderCancel(false);
                _a.Play("TakeDown");
                takeDownTarget.Die();
                break;
            }

            // escape when not moving
            if (!IsMoving(true))
            {
                Debug.Log("take down failed... can't reach target");
                break;
            }

            yield return new WaitForEndOfFrame();
        }

        _isTD = false;
        takeDownTarget = null;
    }

    #endregion

    /// <summary>
    /// Orders unit to move to a position (unit knows how to handle its moving and navigation)
    /// </summary>
    public void MoveTo(Vector3 position)
    {
        // The pending flag and destination are stored before the coroutine runs, so IsMoving(true)
        // is true immediately.
        if (CanMove(position))
        {
            _isMovingPending = true;
            currentDestination = position;
            StartCoroutine(_MoveTo_START());
		}
    }

    public void StopMoveTo()
    {
        // Only acts once the agent is moving; a move that is still only pending is not cancelled
        // here, which is why OrderCancel calls _MoveTo_END directly.
        if (IsMoving(false))
        {
            StartCoroutine(_MoveTo_END());
        }
    }

    /// <summary>
    /// can from move operator
    /// </summary>
    public bool CanMove(Vector3 position)
    {
        // Requires an active agent and no blocking; the position itself is not checked.
        return IsReadyForOrder() && _n!=null;
    }

    /// <summary>
    /// is from cchaacter control moving status
    /// </summary>
    public bool IsMoving(bool orPending)
    {
        // isMovingAssumption covers the frames between SetDestination and the agent reporting a
        // path, so a freshly ordered unit reads as moving.
        if (_n == null)
        {
            return false;
        }

        if (orPending && _isMovingPending)
        {
            return true;
        }

        return isMovingAssumption || _n.hasPath || _n.pathPending;
    }

    /// <summary>
    /// is usage _isMoving attributre
    /// </summary>
    public bool IsMovingPending()
    {
        // Returns the same result as IsMoving(false); _isMovingPending is not read here.
        if (_n == null)
        {
            return false;
        }
        return isMovingAssumption || _n.hasPath || _n.pathPending;
    }

    /// <summary>
    /// move to start
    /// </summary>
    IEnumerator _MoveTo_START()
    {
        // stop current aim (if any)
        if (IsAimingWeapon(true))
        {
            // Any aim in progress is ended before the move starts.
            yield return StartCoroutine(_AimWeapon_END());
        }

        StartCoroutine(_MoveTo_EXECUTE());
    }

    /// <summary>
    /// navigation exec
    /// </summary>
    IEnumerator _MoveTo_EXECUTE()
    {
        // If _MoveTo_END cleared the pending flag first, the order is dropped. The assumption
        // lasts at most 0.5 s while the agent has neither a path nor a pending path.
        if (_isMovingPending)
        {
            _n.Resume();
            _n.SetDestination(currentDestination);
            isMovingAssumption = true;
            _isMovingPending = false;

            float tm=0.5f;  // timer after which the above assumption prob was not resolved..
            while (tm>0 && !_n.hasPath && !_n.pathPending)
            {
                yield return new WaitForEndOfFrame();
                tm-=Time.deltaTime;
            }

            isMovingAssumption = false;
        }
    }

    /// <summary>
    /// end of navigation 
    /// </summary>
    IEnumerator _MoveTo_END()
    {
        // Clears the pending flag and stops the agent, so a queued _MoveTo_EXECUTE also does
        // nothing.
        if (_n)
        {
            _isMovingPending = false;
            _n.Stop();
           _n.ResetPath();
            currentDestination = transform.position;
        }
        yield return new WaitForEndOfFrame();
    }

    #region Drag

    public void Drag(CharacterControl target)
    {
        if (CanDrag(target))
        {
            _isDragPending = true;
            _drag_target = target;
            StartCoroutine(_Drag_START());
        }
    }

    public bool CanDrag(CharacterControl target)
    {
        if (target == null)
        {
            return false;
        }

        // Only dead characters can be dragged, and only by a character ready for orders.
        return (!target.IsAlive() && IsReadyForOrder());
    }

    public bool IsDragging(bool orPending=false)
    {
        if (orPending)
        {
            if (_isDragPending)
            {
                return true;
            }
        }
        return _isDragging;
    }

    public bool IsDragPending()
    {
        return _isDragPending;
    }

    public void StopDrag()
    {
        StartCoroutine(_Drag_END());
    }  

    /// <summary>
    /// Cancels any take down and holsters the weapon. Any earlier drag is waited out before MUTEX,
    /// then _keepDragging is set for the execute loop.
    /// </summary>
    IEnumerator _Drag_START()
    {
        if (IsTakingDown(true))
        {
            Debug.Log("S: dragging bring down take-down...");
            yield return StartCoroutine(_TakeDown_END());
            Debug.Log("... done");
        }

        // holster weapon
        if (IsWeaponSelected())
        {
            yield return StartCoroutine(_SelectWeapon_END());
        }

        // if incase drag is already in process...wait for it before starting new dragging task
        if (_keepDragging)
        {
            yield return StartCoroutine(_Drag_END());
        }

        yield return StartCoroutine(_WaitMutex());

        _keepDragging=true;
        StartCoroutine(_Drag_EXECUTE());
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Clearing _keepDragging ends both waits in _Drag_EXECUTE; this coroutine returns once
    /// _isDragging is false.
    /// </summary>
    IEnumerator _Drag_END()
    {
        _isDragPending = false;
        _keepDragging = false;

        while (IsDragging(false))
        {
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Own colliders are turned off for the drag. The character walks to the body's left hand, and
    /// if close enough crouches, halves animation and agent speed, reaches out and attaches the
    /// limb. Everything is restored when dragging stops.
    /// </summary>
    IEnumerator _Drag_EXECUTE()
    {
        CharacterControl cc = _drag_target;
        bool wereCollidersEnabled = collidersEnabled;
        if (collidersEnabled)
        {
            setChildColliders(false);
        }

        Rigidbody connectedBody;
        Transform limb = GetDragLimb(cc, out connectedBody);
        MoveTo(limb.position);

        while (IsMoving(true) && _keepDragging)
        {
            yield return new WaitForEndOfFrame();
        }

        // Attachment needs the limb within 2 units after walking; a cancelled or short walk skips
        // straight to cleanup.
        if (_keepDragging && Vector3.Distance(limb.position, this.transform.position)<2)
        {
            bool wasCrouched = IsCrouched();
            if (!wasCrouched)
            {
                SetStance(CharacterStance.Crouch);
                while (!IsCrouched())
                {
                    yield return new WaitForEndOfFrame();
                }
            }
            
            animator.speed = 0.5f;

            // The original agent speed is saved so it can be restored after dragging at half
            // speed.
            float movementSpeed = _n.speed;
            _n.speed = movementSpeed / 2;

            ikHandle sHand = _SysTakeIkHandle(ikHandle.BodyPart.RightHand, false);
            sHand.transform.DOMove(limb.position, 0.5f);
            
            yield return new WaitForSeconds(0.5f);

            _isDragging = true;
            _isDragPending = false;

            DragRigidbodyHelper drb=limb.gameObject.GetComponent<DragRigidbodyHelper>();
            if (drb == null)
            {
                drb = limb.gameObject.AddComponent<DragRigidbodyHelper>();
            }

            // The hand handle is released after attaching, so the hand returns to animation while
            // the helper keeps the limb connected.
            drb.Attach(sHand.GetBodyPartTransform(), connectedBody);
            sHand.Release(0.8f);

            yield return new WaitForSeconds(0.8f);

            // Waiting on FixedUpdate keeps the loop in step with physics until _Drag_END clears
            // the flag.
            while (_keepDragging)
            {
                yield return new WaitForFixedUpdate();
            }

            drb.Release();


            if (!wasCrouched)
            {
                SetStance(CharacterStance.Normal);
                while (IsCrouched())
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            animator.speed = 1;
            _n.speed = movementSpeed;
        }

        // Runs whether or not the limb was attached, re-enabling the collisions that GetDragLimb
        // turned off.
        ReleaseDragLimb(limb, connectedBody);
        if (wereCollidersEnabled)
        {
            setChildColliders(true);
        }
        
        _keepDragging = false;
        _isDragging = false;
        _isDragPending = false;
        this._rbDrag = null;

        Debug.Log("S: _Drag_EXECUTE... done");
    }

    private void ReleaseDragLimb(Transform limb, Rigidbody connectedBody)
    {
        connectedBody.detectCollisions = true;
    }

    /// <summary>
    /// Always drags by the body's left hand. Collisions on the left forearm rigidbody are turned
    /// off for the duration; that bone must have a Rigidbody.
    /// </summary>
    private Transform GetDragLimb(CharacterControl cc, out Rigidbody connectedBody)
    {
        Transform limb = cc.leftHand;

        connectedBody=cc.animator.GetBoneTransform(HumanBodyBones.LeftLowerArm).GetComponent<Rigidbody>();
        connectedBody.detectCollisions = false;

        return limb;
    }

    #endregion

    /*************** APIs - AIM WEAPON ***************/

    public void WeaponAimBegin(CharacterControl target)
    {
        _RequestMode(CharacterMode.Aim, target);
    }

    /// <summary>
    /// A target without CharacterControl is still stored for WeaponUse along with the UI hit point,
    /// but gives no head to aim at.
    /// </summary>
    public void WeaponAimBegin(GameObject target, Vector3 uiHitpoint)
    {
        _RequestMode(CharacterMode.Aim, target, uiHitpoint);
    }

    public void WeaponAimBegin()
    {
        // A single null argument binds to the CharacterControl overload, so this requests aim with
        // no target.
        WeaponAimBegin(null);
    }

    public void WeaponAimEnd()
    {
        _RequestMode(CharacterMode.None, null);
    }

    /// <summary>
    /// True while either aim coroutine holds the weapon raised, from the start of raising until
    /// teardown finishes.
    /// </summary>
    public bool WeaponIsAiming()
    {
        return _aiming;
    }

    private GameObject _GetCurrentTarget()
    {
        return _currentModeTarget;
    }

    private Vector3 _GetCurrentTargetUIhit()
    {
        return _currentModeUihit;
    }

    /// <summary>
    /// Fires at the target and hit point stored by the last aim request, or uses the weapon without
    /// a target.
    /// </summary>
    public void WeaponUse()
    {
        if (_selWeapon)
        {
            if (_GetCurrentTarget())
            {
                _selWeapon.UseItem(_GetCurrentTarget(), _GetCurrentTargetUIhit());
            }
            else
            {
                _selWeapon.UseItem();
            }
        }
    }

    /// <summary>
    /// Subscribed only while a weapon is drawn; each fire event starts one recoil, and
    /// _FireWeaponAnimIK ignores overlaps.
    /// </summary>
    void onWeaponFire()
    {
        StartCoroutine(_FireWeaponAnimIK());
    }

    void onWeaponReload(float reloadTime)
    {
        StartCoroutine(_ReloadWeaponAnimIK());
    }

    /*************** APIs - STANCE ***************/

    public void SetStance(CharacterStance stance)
    {
        // Only records the request; Update applies it once no animated action is running.
        _RequestStance(stance);   
    }

    /// <summary>
    /// is charcter control crouch status
    /// </summary>
    public bool IsCrouched()
    {
        // Reads the animator's crouch bool, so it changes only after _StanceCrouch or
        // _StanceNormal sets it, and reads false for dead characters.
        if (!IsAlive() || !animator.isActiveAndEnabled)
        {
            return false;
        }
        return animator.GetBool("crouch");   
    }

    /// <summary>
    /// The bool is set and the stance confirmed only after animations finish and any aim is
    /// dropped.
    /// </summary>
    IEnumerator _StanceNormal()
    {
        yield return StartCoroutine(_WaitForStanceNormal());
        animator.SetBool("crouch", false);
        _ConfirmStance(CharacterStance.Normal);
    }

    IEnumerator _StanceCrouch()
    {
        yield return StartCoroutine(_WaitForStanceCrouch());
        animator.SetBool("crouch", true);
        _ConfirmStance(CharacterStance.Crouch);
    }

    /// <summary>
    /// Stance changes leave aim mode first and wait until the aim teardown confirms None.
    /// </summary>
    IEnumerator _WaitForStanceNormal()
    {
        // wait for animation complete
        yield return StartCoroutine(_WaitForAnimationComplete());

        if (_mode == CharacterMode.Aim)
        {
            _RequestMode(CharacterMode.None, null);

            // wait for mode transition
            while (_mode == CharacterMode.Aim)
            {
                yield return new WaitForEndOfFrame();
            }
        }
    }

    IEnumerator _WaitForStanceCrouch()
    {
        // wait for animation complete
        yield return StartCoroutine(_WaitForAnimationComplete());

        if (_mode == CharacterMode.Aim)
        {
            _RequestMode(CharacterMode.None, null);

            // wait for mode transition
            while (_mode == CharacterMode.Aim)
            {
                yield return new WaitForEndOfFrame();
            }
        }
    }

    private void TestIK()
    {
        StartCoroutine(TestIKSimple());
    }

    private IEnumerator TestIKSimple()
    {
        Animator an = this.GetComponent<Animator>();

        Transform leftFoot = an.GetBoneTransform(HumanBodyBones.LeftFoot);

        ikHandle sHand = _SysTakeIkHandle(ikHandle.BodyPart.LeftHand, true);

        while (sHand.transform.position.y > 0.38f)
        {
            Vector3 pos = sHand.transform.position;

            pos.y -= (0.06f);
            sHand.transform.position = pos;

            yield return new WaitForSeconds(0.05f);
        }

        sHand.Release(0.6f);
    }

    public void EnableIK(bool enabled)
    {
        _ik.enabled = enabled;
    }

    /// <summary>
    /// User handles are separate objects from the system handles that weapon code takes, so user IK
    /// does not clash with them by default.
    /// </summary>
    public ikHandle GetIkHandle(ikHandle.BodyPart part)
    {
        return _GetOrCreateHandle(part, false);
    }

    private ikHandle _GetSysIkHandle(ikHandle.BodyPart part)
    {
        return _GetOrCreateHandle(part, true);
    }

    /// <summary>
    /// A handle without control gets _SysTakeControl with rotation weight 1 or 0; one already in
    /// control just has its weights set again.
    /// </summary>
    private ikHandle _SysTakeIkHandle(ikHandle.BodyPart part, bool includeRotation=true)
    {
        ikHandle o = _GetOrCreateHandle( part, true );
        if (!o.HasControl())
        {
            o.gameObject.SendMessage("_SysTakeControl", (includeRotation ? 1f : 0f));
        }
        else
        {
            o.SetWeights(1, includeRotation ? 1f : 0f);
        }

        return o;
    }

    /// <summary>
    /// Returns the cached handle for the part and kind, creating it on first use; a part not listed
    /// returns null.
    /// </summary>
    private ikHandle _GetOrCreateHandle(ikHandle.BodyPart part, bool isSys)
    {
        ikHandle ikh = null;
        switch (part)
        {
            case ikHandle.BodyPart.HeadLookAt:
                if (isSys)
                {
                    // Unity's overloaded bool test treats a destroyed handle as missing, so a new
                    // one is created in its place.
                    if (_ikSysHead)
                    {
                        ikh = _ikSysHead;
                    }
                    else
                    {
                        _ikSysHead = _CreateIkHandle(part, isSys);
                        ikh = _ikSysHead;
                    }
                }
                else if (_ikHead)
                {
                    ikh = _ikHead;
                }
                else
                {
                    _ikHead = _CreateIkHandle(part, isSys);
                    ikh = _ikHead;
                }
                break;

            case ikHandle.BodyPart.LeftHand:
                if (isSys)
                {
                    if (_ikSysLeftHand)
                    {
                        ikh = _ikSysLeftHand;
                    }
                    else
                    {
                        _ikSysLeftHand = _CreateIkHandle(part, isSys);
                        ikh = _ikSysLeftHand;
                    }
                }
                else if (_ikLeftHand)
                {
                    ikh = _ikLeftHand;
                }
                else
                {
                    _ikLeftHand = _CreateIkHandle(part, isSys);
                    ikh = _ikLeftHand;
                }

                break;

            case ikHandle.BodyPart.RightHand:
                if (isSys)
                {
                    if (_ikSysRightHand)
                    {
                        ikh = _ikSysRightHand;
                    }
                    else
                    {
                        _ikSysRightHand = _CreateIkHandle(part, isSys);
                        ikh = _ikSysRightHand;
                    }
                }
                else if (_ikRightHand)
                {
                    ikh = _ikRightHand;
                }
                else
                {
                    _ikRightHand = _CreateIkHandle(part, isSys);
                    ikh = _ikRightHand;
                }

                break;

            case ikHandle.BodyPart.LeftFoot:
                if (isSys)
                {
                    if (_ikSysLeftFoot)
                    {
                        ikh = _ikSysLeftFoot;
                    }
                    else
                    {
                        _ikSysLeftFoot = _CreateIkHandle(part, isSys);
                        ikh = _ikSysLeftFoot;
                    }
                }
                else if (_ikLeftFoot)
                {
                    ikh = _ikLeftFoot;
                }
                else
                {
                    _ikLeftFoot = _CreateIkHandle(part, isSys);
                    ikh = _ikLeftFoot;
                }

                break;

            case ikHandle.BodyPart.RightFoot:
                if (isSys)
                {
                    if (_ikSysRightFoot)
                    {
                        ikh = _ikSysRightFoot;
                    }
                    else
                    {
                        _ikSysRightFoot = _CreateIkHandle(part, isSys);
                        ikh = _ikSysRightFoot;
                    }
                }
                else if (_ikRightFoot)
                {
                    ikh = _ikRightFoot;
                }
                else
                {
                    _ikRightFoot = _CreateIkHandle(part, isSys);
                    ikh = _ikRightFoot;
                }

                break;
        }

        return ikh;
    }

    /// <summary>
    /// Each handle is a new root-level GameObject named by part plus the character name, such as
    /// "_ik-rh-Soldier" for a system right hand. It is linked back to this character by message.
    /// </summary>
    private ikHandle _CreateIkHandle(ikHandle.BodyPart part, bool isSys)
    {
        string name=string.Empty;
        switch (part)
        {
            case ikHandle.BodyPart.HeadLookAt:
                name = "ik-h-";
                break;
            case ikHandle.BodyPart.LeftHand:
                name = "ik-lh-";
                break;
            case ikHandle.BodyPart.RightHand:
                name = "ik-rh-";
                break;
            case ikHandle.BodyPart.LeftFoot:
                name = "ik-lf-";
                break;
            case ikHandle.BodyPart.RightFoot:
                name = "ik-rf-";
                break;
        }

        if (isSys)
        {
            name = "_" + name;
        }

        GameObject o = new GameObject(name + gameObject.name);
        ikHandle ikh = o.AddComponent<ikHandle>();
        ikh.bodyPart = part;

        if (isSys)
        {
            o.SendMessage("_SetSystem");
        }

        o.SendMessage("_LinkCharacter", this.gameObject);

        return ikh;
    }

    #region IK state process

    /// <summary>
    /// Polls once per frame while an animated action holds the flag.
    /// </summary>
    IEnumerator _WaitForAnimationComplete()
    {
        while (_isCompletingAnimation)
        {
            yield return new WaitForEndOfFrame();
        }
    }

    private void _RequestStance(CharacterStance cs)
    {
        _stanceR = cs;
    }

    private void _ConfirmStance(CharacterStance cs)
    {
        _stance = cs;
    }

    /// <summary>
    /// Ignored when already in the requested mode. Otherwise the target and its GameObject are
    /// stored, and the UI hit point is reset to zero.
    /// </summary>
    private void _RequestMode(CharacterMode cm, CharacterControl target)
    {
        if (_mode != cm)
        {
            _modeR = cm;
            _modeR_target = target;
            if (target)
            {
                _currentModeTarget = target.gameObject;
            }
            else
            {
                _currentModeTarget = null;
            }
            _currentModeUihit = Vector3.zero;
        }
    }
    private void _RequestMode(CharacterMode cm, GameObject target, Vector3 uiHitpoint)
    {
        if (_mode != cm)
        {
            _modeR = cm;
            if (target)
            {
                _modeR_target = target.GetComponent<CharacterControl>();
            }
            else
            {
                _modeR_target = null;
            }
            _currentModeTarget = target;
            _currentModeUihit = uiHitpoint;
        }
    }

    private void _ConfirmMode(CharacterMode newMode)
    {
        _mode = newMode;
    }

    /// <summary>
    /// Without a weapon nothing starts, and the Aim request stays stored, so it is tried again
    /// every Update.
    /// </summary>
    private void _ValidateAimStart()
    {
        if (_selWeapon)
        {
            animator.SetBool("aim", true);
            StartCoroutine(_RunAimIKImpl());
        }
    }

    /// <summary>
    /// Setting _isCompletingAnimation blocks further transitions until the aim teardown clears it;
    /// _EndAim ends the tracking loop.
    /// </summary>
    private void _ValidateAimEnd()
    {
        _isCompletingAnimation = true;

        _EndAim = true;
        aimTarget = null;
    }

    private void _ValidateStanceNormalStart()
    {
        StartCoroutine(_StanceNormal());
    }

    private void _ValidateStanceCrouchStart()
    {
        StartCoroutine(_StanceCrouch());
    }

    /// <summary>
    /// For example, an Aim request starts _RunAimIKImpl, which confirms Aim and sets
    /// _isCompletingAnimation before its first yield. The next frames then skip this method until
    /// the weapon is raised.
    /// </summary>
    private void _UpdateStateTransitions()
    {
        // no need to run if another animation is being completed
        if (_isCompletingAnimation)
        {
            return;
        }

        // mode check
        if (_modeR != _mode)
        {
            if (_modeR == CharacterMode.None && _mode == CharacterMode.Aim)
            {
                _ValidateAimEnd();
            }

            if (_modeR == CharacterMode.Aim)
            {
                _ValidateAimStart();
            }
        }

        // stance check
        if (_stanceR != _stance)
        {
            if (_stanceR == CharacterStance.Normal)
            {
                _ValidateStanceNormalStart();
            }

            if (_stanceR == CharacterStance.Crouch)
            {
                _ValidateStanceCrouchStart();
            }
        }
    }
    #endregion

    #region Death and Dying

    private void OnDestroy()
    {
        FireDestroyEvent();
    }

    private void FireCreateEvent()
    {
        if (_gm != null)
        {
            _gm.SendMessage("OnCharacterCreate", this);
        }
    }

    /// <summary>
    /// character die approach to action 
    /// </summary>
    private void ApplyDieState()
    {
        // Dying cancels every order, including an active drag.
        OrderCancel(true);
    }

    /// <summary>
    /// Orders are cancelled before the GameManager is told and before the onDie behavior starts.
    /// </summary>
    private void FireDieEvent()
    {
        ApplyDieState();

        if (_gm != null)
        {
            _gm.SendMessage("OnCharacterDie", this);
        }

        StartBehavior(onDie);
    }

    private void FireDestroyEvent()
    {
        if (_gm != null)
        {
            _gm.SendMessage("OnCharacterDestroy", this);
        }
    }

    #endregion

    #region Move-No-Navigation

    /// <summary>
    /// The transform's position and rotation are read once, at call time; later movement of that
    /// transform is not followed.
    /// </summary>
    public void MoveNoNavigation(Transform transTo, float duration, bool easeInOut = false)
    {
        StartCoroutine(_MoveNoNavigation(transTo.position, transTo.eulerAngles, duration, easeInOut));
    }

    public void MoveNoNavigation(Vector3 destination, float duration, bool easeInOut = false)
    {
        StartCoroutine(_MoveNoNavigation(destination, transform.eulerAngles, duration, easeInOut));
    }

    public void MoveNoNavigation(Vector3 destination, Vector3 rotation, float duration, bool easeInOut=false)
    {
        StartCoroutine(_MoveNoNavigation(destination, rotation, duration, easeInOut));
    }

    /// <summary>
    /// The agent is switched off for the tween so it does not move the character at the same time.
    /// While off, _n is null, so MoveTo is refused and IsMoving reads false.
    /// </summary>
    IEnumerator _MoveNoNavigation(Vector3 destination, Vector3 rotation, float duration, bool easeInOut)
    {
        _isMovingNoNav = true;
        bool navOn = _n != null && _n.enabled;
        if (navOn)
        {
            EnableNavigation(false);    // turns off
        }

        // InOutSine when easeInOut is set, linear otherwise; both tweens share the same
        // parameters.
        TweenParams tParms=new TweenParams().SetEase(easeInOut ? Ease.InOutSine : Ease.Linear);

        transform.DOMove(destination, duration).SetAs(tParms);
        transform.DORotate(rotation, duration).SetAs(tParms);

        yield return new WaitForSeconds(duration);

        // restore navigation if needed
        if (navOn)
        {
            EnableNavigation(navOn);
        }

        _isMovingNoNav = false;
    }

    public bool IsMovingNoNavigation()
    {
        return _isMovingNoNav;
    }

    #endregion

    #region Animations

    public void OverrideAnimation(string anim, AnimationClip clip)
    {
        // The key is the name of a clip in the base controller, as with
        // AnimatorOverrideController's string indexer.
        overrideController[anim] = clip;
    }

    /// <summary>
    /// The crouch state is captured before the crossfade and restored afterwards. A negative
    /// duration waits for the length of the state playing one frame after the crossfade starts.
    /// </summary>
    public void PlayCustomAnimation(AnimationClip clip, float crossFade=0.0f, float duration=-1)
    {
        bool wasCrouched = IsCrouched();
        playingCustomAnim = true;

        overrideController["custom"] = clip;

        StartCoroutine(_PlayCustomAnim(crossFade, duration, wasCrouched));
    }

    public void PlayCustomAnimationLooped(AnimationClip clip, float crossFade = 0.0f)
    {
        bool wasCrouched = IsCrouched();
        playingCustomAnim = true;

        overrideController["custom"] = clip;

        StartCoroutine(_PlayCustomAnimLooped(crossFade, wasCrouched));
    }

    public void SetAnimationSpeed(float speed)
    {
        _a.speed=speed;
    }

    public float GetAnimationSpeed()
    {
        return _a.speed;
    }

    IEnumerator _PlayCustomAnim(float crossFade, float duration, bool wasCrouched)
    {
        yield return new WaitForEndOfFrame();

        // ExitCustom is cleared before entering the Custom state and set again to leave it.
        _a.SetBool("ExitCustom", false);
        _a.CrossFade("Custom", crossFade);

        yield return new WaitForEndOfFrame();

        _a.SetBool("crouch", wasCrouched);

        AnimatorStateInfo stateInfo = _a.GetCurrentAnimatorStateInfo(0);
        float length=stateInfo.length;

        if (duration < 0)
        {
            duration = length;
        }

        yield return new WaitForSeconds(duration);

        _a.SetBool("ExitCustom", true);
        playingCustomAnim = false;
    }

    IEnumerator _PlayCustomAnimLooped(float crossFade, bool wasCrouched)
    {
        yield return new WaitForEndOfFrame();

        _a.SetBool("ExitCustom", false);
        _a.CrossFade("Custom", crossFade);

        yield return new WaitForEndOfFrame();

        // The looped version never sets ExitCustom; StopCustomAnimation ends it.
        _a.SetBool("crouch", wasCrouched);
    }

    public void StopCustomAnimation()
    {
        _a.SetBool("ExitCustom", true);
        playingCustomAnim = false;
    }

    public bool IsPlayingCustomAnimation()
    {
        return playingCustomAnim;
    }

    public bool IsPlayingDyingAnimation()
    {
        return playingDyingAnim;
    }

    /// <summary>
    /// Does nothing for an already dead character. Otherwise it ragdolls at once, then plays the
    /// sound and fires the die event.
    /// </summary>
    public void Die()
    {
        if (!IsAlive())
        {
            return;
        }
        this.alive = false;
        this.ragdolled = true;

        PlayDieSound();

        FireDieEvent();
    }

    public void DieWithAnimation()
    {
        DieWithAnimation(null, 0.0f, -1f);
    }

    public void DieWithAnimation(float crossFade)
    {
        DieWithAnimation(null, crossFade, -1f);
    }

    /// <summary>
    /// Unlike Die, there is no alive check. The ragdoll starts after the clip length minus 0.06 s,
    /// so a 1.2 s clip ragdolls at 1.14 s. A non-negative duration replaces that time.
    /// </summary>
    public void DieWithAnimation(AnimationClip clip, float crossFade, float duration)
    {
        playingDyingAnim = true;
        if (clip != null)
        {
            overrideController["die"] = clip;
        }

        this.alive = false;

        PlayDieSound();

        FireDieEvent();

        StartCoroutine(_PlayDieAnim(crossFade, duration));
    }

    private void PlayDieSound()
    {
        if (_csnd != null)
        {
            _csnd.PlayDieSound();
        }
    }

    IEnumerator _PlayDieAnim(float crossFade, float duration)
    {
        yield return new WaitForEndOfFrame();

        _a.CrossFade("Die", crossFade);

        yield return new WaitForEndOfFrame();

        AnimatorStateInfo stateInfo = _a.GetCurrentAnimatorStateInfo(0);
        float length = stateInfo.length - 0.06f;

        if (duration >= 0.0f)
        {
            length = duration;
        }

        yield return new WaitForSeconds(length);

        this.ragdolled = true;
        playingDyingAnim = false;
    }

    /// <summary>
    /// Writes the animator's "MoveMode" integer parameter; GetMoveMode reads it back.
    /// </summary>
    public void SetMoveMode(int mm)
    {
        _a.SetInteger("MoveMode", mm);
    }

    public int GetMoveMode()
    {
        return _a.GetInteger("MoveMode");
    }

    public void ClearActiveWeapon()
    {
        this.SetActiveWeapon(-1);
    }

    public bool HasActiveWeapon()
    {
        return this.GetActiveWeapon() != -1;
    }

    /// <summary>
    /// stupid leftover...
    /// </summary>
    public void SetActiveWeapon(int w)
    {
        return;
    }

    /// <summary>
    /// stupid leftover...
    /// </summary>
    public int GetActiveWeapon()
    {
        return 0;
    }
    
    #endregion

    /// <summary>
    /// Checks alive players, then dead players, alive NPCs and dead NPCs, returning the first
    /// visible one. It requires a GameManager.
    /// </summary>
    public CharacterControl CanSee(bool checkAlivePlayers=true, bool checkDeadPlayers=true, bool checkAliveNpc=true, bool checkDeadNpc=true)
    {
        CharacterControl othr=null;

        if (checkAlivePlayers)
        {
            othr=CanSee(_gm.GetAlivePlayers() );
            if (othr != null)
            {
                return othr;
            }   
        }

        if (checkDeadPlayers)
        {
            othr = CanSee(_gm.GetDeadPlayers());
            if (othr != null)
            {
                return othr;
            }   
        }

        if (checkAliveNpc)
        {
            othr = CanSee(_gm.GetAliveNPCs());   
            if (othr != null)
            {
                return othr;
            }
        }

        if (checkDeadNpc)
        {
            othr = CanSee(_gm.GetDeadNPCs());
            if (othr != null)
            {
                return othr;
            }   
        }

        return othr;
    }

    /// <summary>
    /// determines if can take call out target
    /// </summary>
    public CharacterControl CanSee(CharacterControl[] others)
    {
        // Skips itself and returns the first visible character in array order.
        foreach (CharacterControl other in others)
        {
            if (other != this && CanSee(other))
            {
                return other;
            }
        }

        return null;
    }

    void OnDrawGizmos()
    {
    }

    /// <summary>
    /// Falls back to the root position when no head bone was found.
    /// </summary>
    public Vector3 GetPositionHead()
    {
        if (head)
        {
            return head.transform.position;
        }
        return transform.position;
    }

    /// <summary>
    /// can see blocked the target
    /// </summary>
    public bool CanSee(CharacterControl other)
    {
        // The range uses head-to-head distance. The angle is measured from the eye to the target's
        // canSeeTargetObject against the body's forward. The ray from the eye must hit a collider
        // whose character root is the target.
        bool can_see=false;

        if (this.IsAlive())
        {
            // Cant see... I am too far
            float 	distance=Vector3.Distance( other.GetPositionHead(), this.GetPositionHead() );
            if ( distance<=viewDistance )
            {
                // Can See... I am in-range
                Vector3 	forward = this.transform.position + this.transform.up;
                if (this.head)
                {
                    forward = this.GetPositionHead();
                }

                Vector3 		direction = other.canSeeTargetObject.transform.position - forward;
                float 	angle	   = Vector3.Angle(direction, this.transform.forward);
            
                // Can See... target in within FOV
                RaycastHit hit;
                // The ray is limited to viewDistance, and the first collider hit decides, so
                // anything in between blocks the view.
                if ( angle<fieldOfViewAngle*0.5f && Physics.Raycast(forward, direction.normalized, out hit, viewDistance) ) 
                {
                    // Can See... clear line of sight
                    CharacterControl character=GetOuterCharacterControl(hit.collider.gameObject);
                    if (character && character.gameObject==other.gameObject)
                    {
                        can_see=true;
                    }
		        }
            }
        }

        return can_see;
    }

    private CharacterControl GetOuterCharacterControl(GameObject go)
    {
        return CharacterUtil.GetCharacterRoot(go);
    }

    public bool IsAlive()
    {
        return alive;
    }

    /// <summary>
    /// Alive and not blocking orders; MoveTo, TakeDown, Drag and TurnTo all require it.
    /// </summary>
    public bool IsReadyForOrder()
    {
        return IsAlive() && !IsBlockingOrders();
    }

    public void TurnTo(Vector3 position)
    {
        if (IsReadyForOrder())
        {
            // Turns instantly, with no rotation over time.
            this.transform.LookAt(position);
        }
    }

    public bool IsIdle()
    {
        return !IsMoving(true) && !IsTurning();
    }

    public bool IsTurning()
    {
        return false;
    }

    public void SwitchWeapon(int w)
    {
    }

    public int GetCurrentWeapon()
    {
        return 0;
    }

    /// <summary>
    /// With cancelCurrent, takedowns, pending drags and moves stop, but an active drag continues
    /// because a hard cancel is used.
    /// </summary>
    public void BlockOrders(bool block, bool cancelCurrent=false)
    {
        if (cancelCurrent)
        {
            OrderCancel(false);
        }
        blockOrders = block;
    }

    public bool IsBlockingOrders()
    {
        return blockOrders;
    }

    /// <summary>
    /// Take downs and moving, pending or active, always count. Drags count when active or pending
    /// with inclSoftOrders, and only when pending without it.
    /// </summary>
    public bool HasActiveOrders(bool inclSoftOrders)
    {
        if (IsTakingDown(true))
        {
            return true;
        }

        if (inclSoftOrders)
        {
            if (IsDragging(true))
            {
                return true;
            }
        }
        else
        {
            if (IsDragPending())
            {
                return true;
            }
        }

        if (IsMoving(true))
        {
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Mirrors HasActiveOrders. A hard cancel stops only pending drags, and moves are ended even
    /// when only pending.
    /// </summary>
    public void OrderCancel(bool inclSoftOrders)
    {
        if (IsTakingDown(true))
        {
            StopTakeDown();
        }

        if (inclSoftOrders)
        {
            if (IsDragging(true))
            {
                Debug.Log("OrderCancel stop drag");
                StopDrag();
            }
        }
        else
        {
            if (IsDragPending())
            {
                Debug.Log("OrderCancel stop pending drag");
                StopDrag();
            }
        }

        if (IsMoving(true))
        {
            StartCoroutine(_MoveTo_END());
        }
    }

    /// <summary>
    /// 접촉중 여부
    /// </summary>
    public bool IsColliding(CharacterControl colWith)
	{
		// Linear search of the list kept by OnTriggerEnter/OnTriggerExit.
		foreach (CharacterControl cc in characterCollisions)
		{
			if (cc==colWith)
			{
				return true;
			}
		}

        return false;
	}

    /// <summary>
    /// Plays the take down pair directly, with no range or state checks; the target must have an
    /// Animator.
    /// </summary>
    public void Attack(GameObject target)
    {
        Animator trgtAnim = target.GetComponent<Animator>();

        trgtAnim.Play("TakeDownVictim");
        _a.Play("TakeDown");
    }

    /// <summary>
    /// 사용안함
    /// </summary>
    public void Kill()
    {
    }

    /// <summary>
    /// start ragdoll processing
    /// </summary>
    public void StartRagdoll()
    {
        this.ragdolled = true;
    }

    /// <summary>
    /// Contact-occurring-events of collide strm
    /// </summary>
	void OnTriggerEnter( Collider other )
	{
        // character control?
        CharacterControl cc = other.gameObject.GetComponent<CharacterControl>();
        // GetComponent looks only at the collider's own GameObject, so only another character's
        // root collider is recorded. Body-part colliders get OnCharacterEnter instead, which is
        // optional for them.
        if (cc != null)
        {
            characterCollisions.Add(cc);
        }
        else
        {
            // let others know a body part is colliding (or any other object...the other object should listen)
            other.gameObject.SendMessage("OnCharacterEnter", this.gameObject, SendMessageOptions.DontRequireReceiver);
        }
    }

    void OnTriggerExit(Collider other)
    {
        // character control?
        CharacterControl cc = other.gameObject.GetComponent<CharacterControl>();
        if (cc != null)
        {
            // List.Remove removes one entry, so entries added several times need as many exits.
            characterCollisions.Remove(cc);
        }
        else
        {
            // let others know a body part is colliding (or any other object...the other object should listen)
            other.gameObject.SendMessage("OnCharacterExit", this.gameObject, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// navAvoidance is 0, stop condition
    /// </summary>
	public float navigationAvoidanceRadius
	{
		// Reads and writes the agent radius; without an agent it reads 0 and writes are ignored.
		get {
			if (_n==null)
			{
				return 0;
			}
			return _n.radius;
		}
		set {
			if (_n==null)
			{
				return;
			}
			_n.radius=value;
		}
	}

    #region Ragdoll and animation

    /// <summary>
    /// Default value animated (0) means a new character starts under animation control.
    /// </summary>
    private enum RagdollState
    {
        animated,   // mecanim is fully in control
        ragdolled,  // mecanim is disabled
        blendToAnim // mecanim is in control, but the ragdoll is still driving the root bone 
    }
    /// <summary>
    /// After ragdolling, the root is re-aligned for 0.05 s, then the pose blends to the animation
    /// over 0.5 s.
    /// </summary>
    private float ragdollToMecanimBlendTime = 0.5f;
    private float mecanimToGetUpTransitionTime = 0.05f;

    /// <summary>
    /// Starting far in the past keeps the blend formula well below zero until a real ragdoll ends.
    /// </summary>
    private float ragdollingEndTime = -100f;  // 래그돌이 끝난 시간 (초기값은 충분히 과거의 시간)
    private bool collidersEnabledBeforeRagdoll;

    /// <summary>
    /// Reading true means ragdolled or still blending back. Setting true only works from animated,
    /// and setting false only from ragdolled, so repeated sets are harmless.
    /// </summary>
    public bool ragdolled
    {
        get
        {
            return state != RagdollState.animated;
        }
        set
        {
            if (value==true)
            {
                if (state == RagdollState.animated)
                {
                    // Disable animator temporarily and set ragdoll
                    _ik.enabled = false;
                    _ikLook.enabled = false;

                    setKinematic(false);
                    anim.enabled = false;
                    collidersEnabledBeforeRagdoll = collidersEnabled;
                    // setChildColliders forces the root collider on, so the root collider is
                    // disabled afterwards to leave only the limb colliders active.
                    setChildColliders(true);
                    this.GetComponent<Collider>().enabled = false;
                    state = RagdollState.ragdolled;

                    if (onRagdoll)
                    {
                        StartBehavior(onRagdoll);
                    }
                }
            }
            else
            {
                if (state == RagdollState.ragdolled)
                {
                    // Recovery restores kinematic bodies and the earlier collider setting, and
                    // records the time and ragdoll pose used by LateUpdate.
                    setKinematic(true);
                    setChildColliders(collidersEnabledBeforeRagdoll);
                    ragdollingEndTime = Time.time;
                    anim.enabled = true;
                    state = RagdollState.blendToAnim;

                    // store the ragdolled position for blending
                    foreach (BodyPart ba in bodyParts)
                    {
                        ba.storedRotation = ba.transform.rotation;
                        ba.storedPosition = ba.transform.position;
                    }

                    ragdolledFeetPosition = 0.5f * (anim.GetBoneTransform(HumanBodyBones.LeftToes).position + anim.GetBoneTransform(HumanBodyBones.RightToes).position);
                    ragdolledHeadPosition = anim.GetBoneTransform(HumanBodyBones.Head).position;
                    ragdolledHipPosition = anim.GetBoneTransform(HumanBodyBones.Hips).position;

                    // Initiate get up animation
                    if (anim.GetBoneTransform(HumanBodyBones.Hips).forward.y > 0)
                    {
                        anim.SetBool("GetUpFromBack", true);
                    }
                    else
                    {
                        anim.SetBool("GetUpFromBelly", true);
                    }

                    // re-enable the IK
                    _ik.enabled = true;
                    _ikLook.enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// GetComponentsInChildren includes the root collider, which is forced back on after the loop.
    /// collidersEnabled records the last value applied.
    /// </summary>
    private void setChildColliders(bool newValue)
    {
        bool hasMotherCollider = false;
        Collider motherCollider = this.GetComponent<Collider>();
        if (motherCollider)
        {
            hasMotherCollider = motherCollider.enabled;
        }
        
        Component[] comps = GetComponentsInChildren(typeof(Collider));
        foreach (Component comp in comps)
        {
            Collider collider = comp as Collider;
            collider.enabled = newValue;
        }

        if (motherCollider)
        {
            motherCollider.enabled = true;
        }

        this.collidersEnabled = newValue;
    }

    /// <summary>
    /// Every child rigidbody follows newValue, but the root rigidbody always stays kinematic and
    /// the root collider enabled.
    /// </summary>
    private void setKinematic(bool newValue)
    {
        Component[] comps = GetComponentsInChildren(typeof(Rigidbody));
        foreach (Component comp in comps)
        {
            Rigidbody rigidbody = comp as Rigidbody;
            rigidbody.isKinematic = newValue;
        }

        this.GetComponent<Rigidbody>().isKinematic = true;
        this.GetComponent<Collider>().enabled = true;
    }

    /// <summary>
    /// Runs after the animator has evaluated, so the get-up triggers set in the ragdoll setter are
    /// consumed for one frame and then cleared.
    /// </summary>
    private void LateUpdate()
    {
        if (anim.enabled)
        {
            anim.SetBool("GetUpFromBelly", false);
            anim.SetBool("GetUpFromBack", false);
        }
        if (state == RagdollState.blendToAnim)
        {
            // During the first 0.05 s the root is moved under the ragdolled hips and set on the
            // ground, then rotated so the animated head-to-feet direction matches the ragdoll's.
            if (Time.time <= ragdollingEndTime + mecanimToGetUpTransitionTime)
            {
                Vector3 animatedToRagdolled = ragdolledHipPosition - anim.GetBoneTransform(HumanBodyBones.Hips).position;
                Vector3 newRootPosition = transform.position + animatedToRagdolled;

                // Get ground height
                RaycastHit[] hits = Physics.RaycastAll(new Ray(newRootPosition, Vector3.down));

                // The root height becomes the highest hit point below it that is not part of this
                // character, and never less than 0.
                newRootPosition.y = 0;
                foreach (RaycastHit hit in hits)
                {
                    if (!hit.transform.IsChildOf(transform))
                    {
                        newRootPosition.y = Mathf.Max(newRootPosition.y, hit.point.y);
                    }
                }

                transform.position = newRootPosition;

                Vector3 ragdolledDirection = ragdolledHeadPosition - ragdolledFeetPosition;
                ragdolledDirection.y = 0;

                Vector3 meanFeetPosition = 0.5f * (anim.GetBoneTransform(HumanBodyBones.LeftFoot).position + anim.GetBoneTransform(HumanBodyBones.RightFoot).position);
                Vector3 animatedDirection = anim.GetBoneTransform(HumanBodyBones.Head).position - meanFeetPosition;
                animatedDirection.y = 0;

                transform.rotation *= Quaternion.FromToRotation(animatedDirection.normalized, ragdolledDirection.normalized);
            }

            // With ragdolling ended at 10 s, blendAmount is 1 at 10.05 s, 0.5 at 10.30 s and 0 at
            // 10.55 s, when the state returns to animated.
            float blendAmount = 1.0f - ((Time.time - ragdollingEndTime - mecanimToGetUpTransitionTime) / ragdollToMecanimBlendTime);
            blendAmount = Mathf.Clamp01(blendAmount);

            foreach (BodyPart ba in bodyParts)
            {
                // The root is skipped. Only the hips blend position; every other part blends
                // rotation alone, so the skeleton keeps its proportions.
                if (ba.transform != transform)
                {
                    if (ba.transform == anim.GetBoneTransform(HumanBodyBones.Hips))
                    {
                        ba.transform.position = Vector3.Lerp(ba.transform.position, ba.storedPosition, blendAmount);
                    }
                    ba.transform.rotation = Quaternion.Slerp(ba.transform.rotation, ba.storedRotation, blendAmount);
                }
            }

            if (blendAmount == 0)
            {
                state = RagdollState.animated;
                return;
            }
        }
    }    

    // build list of body-capsules (to preserve original bind pose)
    public class BodyPart
    {
        /// <summary>
        /// storedPosition and storedRotation hold the ragdoll pose captured when the ragdoll ends,
        /// and are the start point of the blend.
        /// </summary>
        public Transform transform;
        public Vector3 storedPosition;
        public Quaternion storedRotation;
    }
    private List<BodyPart> bodyParts=new List<BodyPart>();

    private RagdollState state;
    private Vector3 ragdolledHipPosition, ragdolledHeadPosition, ragdolledFeetPosition;
    private Animator anim;
    #endregion

    #region behavior

    /// <summary>
    /// The "m.character" variable is set before EnableBehavior so the tree sees this character from
    /// its first tick.
    /// </summary>
    protected void StartBehavior(BehaviorDesigner.Runtime.BehaviorTree bt) {
        if (bt == null)
            return;
        BTUtil.SetGameObject(bt, "m.character", this.gameObject);
        bt.EnableBehavior();
    }

    /// <summary>
    /// Adds a new tree that already has the "m.character" SharedGameObject variable StartBehavior
    /// fills.
    /// </summary>
    void editorCreateBehavior()
    {
        BehaviorDesigner.Runtime.BehaviorTree bt = gameObject.AddComponent<BehaviorDesigner.Runtime.BehaviorTree>();
        bt.SetVariable("m.character", new BehaviorDesigner.Runtime.SharedGameObject());
    }

    #endregion

}
