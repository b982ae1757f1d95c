/*
 * Describes an inventory item of one of three kinds: a generic ability, a weapon or an ammo pack.
 * UseItem starts a coroutine for the item's kind. For a weapon, UseWeapon switches the WeaponBase
 * on for useDuration; for a generic item, UseAbility checks readiness, waits out duration, counts
 * the use and holds a cooldown. Weapon items subscribe to WeaponBase events in Start, drop them in
 * OnDestroy, and pass them on through the Trigger methods. Each Trigger method copies the item
 * state into a behavior tree through StartBehavior and then raises the matching C# event, and
 * _owner feeds both ammo reloads and those trees.
 */
using UnityEngine;
using System.Collections;
using HeavyDutyInspector;
using BehaviorDesigner.Runtime;

public class CharacterItem : MonoBehaviour { 
	
	
	/// <summary>
	/// Filled by GenerateUniqueId in Awake when left empty; WeaponReload uses it to delete a spent
	/// ammo pack from the owner, and behaviors receive it as m.id.
	/// </summary>
	public string id;
	public string group;
	
	
	public enum CharacterItemType {
		Generic,
		Weapon,
		AmmoPack
	};
	
	public CharacterItemType type;
	
	public Sprite icon;
	
	public enum WeaponAnim {
		Custom,
		PistolIK,
		RifleIK
	};
	
	public enum WeaponCharacterAim {
		Head,
		Body
	};
	
	/// <summary>
	/// HideConditional keys each field's inspector visibility on the value of type; the enum values
	/// given with it mark the item kinds the field belongs to.
	/// </summary>
	[HideConditional("type", (int)CharacterItemType.Weapon)]
	public WeaponAnim weaponAnim = WeaponAnim.PistolIK;
	[HideConditional("type", (int)CharacterItemType.Weapon)]
	public WeaponBase weaponObject;
	[HideConditional("type", (int)CharacterItemType.Weapon)]
	public Transform drawnLocation;
	[HideConditional("type", (int)CharacterItemType.Weapon)]
	public Transform ammoLocation;
	[HideConditional("type", (int)CharacterItemType.Weapon)]
	public Transform holsterLocation;
	/// <summary>
	/// Seconds UseWeapon keeps the weapon switched on and _inUse set; zero or less ends the use
	/// after one frame.
	/// </summary>
	[HideConditional("type", (int)CharacterItemType.Weapon)]
	public float useDuration = 0;
	
	[HideConditional("type", (int)CharacterItemType.Weapon)]
	public WeaponCharacterAim defaultCharacterAim = WeaponCharacterAim.Body;
	[HideConditional("type", (int)CharacterItemType.Weapon)]
	public bool isAimDoubleHanded = true;
	
	[HideConditional("type", (int)CharacterItemType.Weapon)]
	public float holsterSpeed = 0.5f;
	
	[HideConditional("type", (int)CharacterItemType.Weapon)]
	public float kickBackHorizontal = 0.5f;
	[HideConditional("type", (int)CharacterItemType.Weapon)]
	public float kickBackVertial = 0.25f;
	
	/// <summary>
	/// When true, WeaponReload only reloads by consuming an ammo pack item held by the owner.
	/// </summary>
	[HideConditional("type", (int)CharacterItemType.Weapon)]
	public bool requiresAmmoInventory = false;
	/// <summary>
	/// When true, onOutOfAmmo calls WeaponReload right away.
	/// </summary>
	[HideConditional("type", (int)CharacterItemType.Weapon)]
	public bool ammoAutoReload = true;
	
	/// <summary>
	/// Seconds UseAbility waits between the use-begin and use-end triggers of a generic item; zero
	/// or less waits one frame.
	/// </summary>
	[HideConditional("type", (int)CharacterItemType.Generic)]
	public float duration = 0;
	
	[HideConditional("type", (int)CharacterItemType.Generic)]
	public float range;
	
	/// <summary>
	/// Seconds after a generic use ends during which IsReadyForUse refuses the item; zero or less
	/// means no cooldown.
	/// </summary>
	[HideConditional("type", (int)CharacterItemType.Generic)]
	public float cooldown = 0;
	
	[HideConditional("type", (int)CharacterItemType.Generic)]
	public float level;
	
	/// <summary>
	/// -1 means unlimited; otherwise IsReadyForUse refuses once _useCount reaches it, e.g. useLimit
	/// 3 allows uses at counts 0, 1 and 2.
	/// </summary>
	[HideConditional("type", (int)CharacterItemType.Generic)]
	public int useLimit = -1;
	
	[HideConditional("type", (int)CharacterItemType.AmmoPack, (int)CharacterItemType.Weapon)]
	public string ammoType;
	[HideConditional("type", (int)CharacterItemType.AmmoPack)]
	public bool destroyWhenConsumed;
	
	/// <summary>
	/// Trees started by StartBehavior from the Trigger method of the same name, before the matching
	/// C# event is raised.
	/// </summary>
	[Header("Behaviors")]
	public BehaviorTree onChangeOwner;
	
	[HideConditional("type", (int)CharacterItemType.Generic, (int)CharacterItemType.Weapon)]
	public BehaviorTree onUseBegin;
	
	[HideConditional("type", (int)CharacterItemType.Generic, (int)CharacterItemType.Weapon)]
	public BehaviorTree onUseEnd;
	
	[HideConditional("type", (int)CharacterItemType.AmmoPack)]
	public BehaviorTree onConsumeAmmo;
	
	[HideConditional("type", (int)CharacterItemType.Weapon)]
	public BehaviorTree onWeaponFire;
	[HideConditional("type", (int)CharacterItemType.Weapon)]
	public BehaviorTree onWeaponDraw;
	[HideConditional("type", (int)CharacterItemType.Weapon)]
	public BehaviorTree onWeaponHolster;
	[HideConditional("type", (int)CharacterItemType.Weapon)]
	public BehaviorTree onWeaponOutOfAmmo;
	[HideConditional("type", (int)CharacterItemType.Weapon)]
	public BehaviorTree onWeaponReload;
	
	[HideConditional("type", (int)CharacterItemType.Generic)]
	public BehaviorTree onCooldown;
	
	/// <summary>
	/// dummyButton holds no data; it only anchors the inspector button that calls
	/// editorCreateBehavior.
	/// </summary>
	[Comment("CharacterItem Behaviors support specific runtime variables. Use button below to easily create Behaviors with the supported variables pre-configured.")]
	[Button("Create Behavior", "editorCreateBehavior")]
	public bool dummyButton;
	
	
	// item use events -----------------------------------------------------------------
	public event CharacterItemEvent		OnUseBegin;
	public event CharacterItemEvent		OnUseEnd;
	
	public event CharacterItemEvent		OnWeaponFire;
	/// <summary>
	/// Carries the reload time in seconds reported by the weapon.
	/// </summary>
	public event CharacterItemWithParamEvent 	OnWeaponReload;
	public event CharacterItemEvent    	OnWeaponOutOfAmmo;
	public event CharacterItemEvent    	OnWeaponDraw;
	public event CharacterItemEvent    	OnWeaponHolster;
	
	public event CharacterItemEvent 	OnConsumeAmmo;
	
	/// <summary>
	/// Carries the cooldown length in seconds.
	/// </summary>
	public event CharacterItemWithParamEvent 	OnCooldown;
	
	public event CharacterItemChangeOwnerEvent OnChangeOwner;
	//-----------------------------------------------------------------------------------
	
	// owner of this item 
	private CharacterControl _owner; 
	
	// flag will be true while this item is in use (weapon attack, ability use, etc)
	private bool _inUse = false;
	
	// usually the thing being attacked (ex: enemey body, enemy object)
	// sent with the Use command
	private GameObject _target = null;
	
	// how many times this item has been used - for items like Generics. 
	// It usually gets compared to the useLimit variable to limit total number of uses
	private int _useCount = 0;
	
	// flag will be set true while this item is "cooling down". 
	private bool _inCoolDown = false;
	
	/// <summary>
	/// Time.time when the current cooldown began, read by GetRemaingCooldownTime.
	/// </summary>
	private float _timeStartCooldown = 0;

	/// <summary>
	/// Set by WaitReload for the reload time the weapon reports; IsReadyForUse refuses the weapon
	/// meanwhile.
	/// </summary>
	private bool _reloading = false;
	
	/// <summary>
	/// Static, so all CharacterItem instances share it when numbering generated ids.
	/// </summary>
	private static int creationCount = 0;
	/// <summary>
	/// Stored with _target by UseItem so the weapon and later behaviors read the same aim point.
	/// </summary>
	private Vector3 _uiHitpoint = Vector3.zero;
	
	/// <summary>
	/// Awake runs before Start, so the id exists before any behavior can read it.
	/// </summary>
	private void Awake() {
		GenerateUniqueId();
	}
	
	
	private void Start() {
		if(type == CharacterItemType.Weapon) {
			InitWeapon();
		}
	}
	
	private void OnDestroy() {
		if(type == CharacterItemType.Weapon) {
			ReleaseWeapon();
		}
	}
	
	/// <summary>
	/// Builds an id from a prefix for the type and the shared count, e.g. a weapon that is the
	/// third item to need a generated id becomes weapon-3; ids set in the inspector are kept.
	/// </summary>
	protected void GenerateUniqueId() {
		/// not the perfect unique generator, but should be good enough
		if(string.IsNullOrEmpty(id)) {
			creationCount += 1;
			
			string sid = string.Empty + creationCount;
			if(type == CharacterItemType.Weapon) {
				sid = "weapon-" + sid;
			}
			if(type == CharacterItemType.Generic) {
				sid = "generic-" + sid;
			}
			if(type == CharacterItemType.AmmoPack) {
				sid = "ammo-" + sid;
			}
			id = sid;
		}
	}
	
	
	private void _OnWeaponDraw() {
		TriggerWeaponDraw();
	}
	
	private void _OnWeaponHolster() {
		TriggerWeaponHolster();
	}
	
	/// <summary>
	/// An object without a CharacterControl leaves _owner null, and the change-owner behavior then
	/// sees m.owner as null.
	/// </summary>
	private void _OnChangeOwner(GameObject owner) {
		if(owner != null) {
			_owner = owner.GetComponent<CharacterControl>();
		} else {
			_owner = null;
		}
		TriggerChangeOwner(_owner);
	}
	
	private void _OnChangeOwnerClear() {
		_owner = null;
		TriggerChangeOwner(_owner);
	}
	
	public CharacterControl GetOwner() {
		return _owner;
	}
	
	/// <summary>
	/// Call to have the item perform it's action (weapon shoot, etc) Sometimes
	/// specify a target (caster will usually want to set the target after they aim,
	/// to make sure the target does not change).
	/// </summary>
	/// <param name='target'>
	/// Target.
	/// </param>
	/// <param name='uiHitpoint'>
	/// Ui hitpoint.
	/// </param>
	public void UseItem(GameObject target, Vector3 uiHitpoint) {
		// A call during a running use is ignored, so that use's _target and _uiHitpoint are not
		// overwritten.
		if(IsInUse()) {
			return;
		}
		
		_target = target;
		_uiHitpoint = uiHitpoint;
		// The weapon must also not be busy. The coroutine is started by name so StopUse can stop
		// it by name. Ammo packs do nothing here.
		if(type == CharacterItemType.Weapon && weaponObject && !weaponObject.IsWeaponInUse()) {
			StartCoroutine("UseWeapon");
		} else if(type == CharacterItemType.Generic) {
			// UseAbility checks IsReadyForUse itself, so a generic item in cooldown or past its
			// limit just waits one frame and ends.
			StartCoroutine(UseAbility());
		}
	}
	
	public void UseItem() {
		UseItem(null, Vector3.zero);
	}
	
	/// <summary>
	/// What a hack, but should work mostly...
	/// </summary>
	public void WeaponReload() {
		if(weaponObject) {
			// With an ammo inventory, a reload costs one pack: the first pack when ammoType is
			// empty, otherwise one matching ammoType. No owner or no packs means no reload.
			if(requiresAmmoInventory) {
				if(_owner && _owner.GetAmmoItems().Count > 0) {
					CharacterItem useAmmo = null;
					if(string.IsNullOrEmpty(ammoType)) {
						useAmmo = _owner.GetAmmoItems()[0];
					} else {
						useAmmo = _owner.GetAmmoItemWithAmmoType(ammoType);
					}
					
					if(useAmmo) {
						// Consumption fires before DeleteItem removes the pack by id. Unity's
						// Destroy takes effect after the current update, so a self-destroying pack
						// is still live here.
						useAmmo.TriggerConsumeAmmo();
						_owner.DeleteItem(useAmmo.id);
						
						weaponObject.Reload();
					}
				}
			} else {
				weaponObject.Reload();
			}
		}
	}
	
	/// <summary>
	/// Returns zero for a non-weapon or one without weaponObject, which IsReadyForUse treats as out
	/// of ammo.
	/// </summary>
	public int GetWeaponRemainingAmmo() {
		if(IsWeapon() && weaponObject != null) {
			return weaponObject.GetCurrentAmmo();
		}
		
		return 0;
	}
	
	public int GetWeaponMaxAmmo() {
		if(IsWeapon() && weaponObject != null) {
			return weaponObject.GetMaxAmmo();
		}
		
		return 0;
	}
	
	public bool IsWeapon() {
		return type == CharacterItemType.Weapon;
	}
	
	public bool IsGeneric() {
		return type == CharacterItemType.Generic;
	}
	
	public bool IsAmmoPack() {
		return type == CharacterItemType.AmmoPack;
	}
	public bool IsInUse() {
		return _inUse;
	}
	
	/// <summary>
	/// Every kind fails while in use. Generic items also fail during cooldown or at the use limit,
	/// and weapons also fail while reloading or with no ammo left. Ammo packs are ready whenever
	/// not in use.
	/// </summary>
	public bool IsReadyForUse() {
		if(_inUse) {
			return false;
		}
		
		if(IsGeneric()) {
			if(_inCoolDown) {
				return false;
			}
			
			if(useLimit != -1 && _useCount >= useLimit) {
				return false;
			}
		} else if(IsWeapon()) {
			if(_reloading) {
				return false;
			}
			if(GetWeaponRemainingAmmo() <= 0) {
				return false;
			}
		}
		
		return true;
	}
	
	public bool IsWeaponReloading() {
		return _reloading;
	}
	
	public bool IsInCooldown() {
		return _inCoolDown;
	}
	
	/// <summary>
	/// Counts down from the cooldown start, e.g. a cooldown of 5 started at time 10 gives 3 at time
	/// 12. The result is clamped to 0 if the flag is still set after the time has passed.
	/// </summary>
	public float GetRemaingCooldownTime() {
		if(!_inCoolDown) {
			return 0;
		}
		
		float remain = cooldown - (Time.time - _timeStartCooldown);
		if(remain < 0) {
			remain = 0;
		}
		
		return remain;
	}
	
	/// <summary>
	/// Only a weapon use can be cut short; a generic ability runs to its end.
	/// </summary>
	public void StopUse() {
		if(_inUse && IsWeapon()) {
			StopCoroutine("UseWeapon");
			_inUse = false;
			weaponObject.UseWeapon(false);
		}
	}
	
	private IEnumerator UseAbility() {
		if(IsReadyForUse()) {
			// _inUse is set before the begin trigger, so a UseItem call made from a begin handler
			// is ignored.
			_inUse = true;
			TriggerUseBegin();
			
			if(duration <= 0) {
				yield return new WaitForEndOfFrame();
			} else {
				yield return new WaitForSeconds(duration);
			}
	
			TriggerUseEnd();
			
			_inUse = false;
			// A use counts only once it ends, and the cooldown starts then too: with duration 2
			// and cooldown 5, the item is ready again 7 seconds after the use began.
			_useCount += 1;
			if(cooldown > 0) {
				_inCoolDown = true;
				_timeStartCooldown = Time.time;
				TriggerCooldown(cooldown);
				yield return new WaitForSeconds(cooldown);
				_inCoolDown = false;
			}
		} else {
			yield return new WaitForEndOfFrame();
		}
	}
	
	/// <summary>
	/// Routes the weapon's begin, end, fire, out-of-ammo and reload events through this item's
	/// Trigger methods.
	/// </summary>
	protected void InitWeapon() {
		if(weaponObject) {
			weaponObject.OnWeaponBeginUse 	+= new WeaponBase.WeaponEvent(onBeginWeapon);
			weaponObject.OnWeaponEndUse 	+= new WeaponBase.WeaponEvent(onEndWeapon);
			weaponObject.OnWeaponFire 		+= new WeaponBase.WeaponEvent(onFireWeapon);
			weaponObject.OnWeaponOutOfAmmo	+= new WeaponBase.WeaponEvent(onOutOfAmmo);
			weaponObject.OnWeaponReload		+= new WeaponBase.WeaponWithParamEvent(onReloadWeapon);
		}
	}

	protected void ReleaseWeapon() {
		if(weaponObject) {
			// Removing newly built delegates works because delegate equality compares target and
			// method.
			weaponObject.OnWeaponBeginUse 	-= new WeaponBase.WeaponEvent(onBeginWeapon);
			weaponObject.OnWeaponEndUse 	-= new WeaponBase.WeaponEvent(onEndWeapon);
			weaponObject.OnWeaponFire 		-= new WeaponBase.WeaponEvent(onFireWeapon);
			weaponObject.OnWeaponOutOfAmmo	-= new WeaponBase.WeaponEvent(onOutOfAmmo);
			weaponObject.OnWeaponReload		-= new WeaponBase.WeaponWithParamEvent(onReloadWeapon);
		}
	}
	
	/// <summary>
	/// Aims the weapon first when a target was given, then keeps it switched on for useDuration.
	/// Use begin and end triggers for weapons come from the WeaponBase events, not from here.
	/// </summary>
	private IEnumerator UseWeapon() {
		if(_target) {
			weaponObject.OnUserTarget(_target, _uiHitpoint);
		}
		weaponObject.UseWeapon(true);
		_inUse = true;
		
		if(useDuration <= 0) {
			yield return new WaitForEndOfFrame();
		} else {
			yield return new WaitForSeconds(useDuration);
		}
		
		_inUse = false;
		weaponObject.UseWeapon(false);
	}
	
	/// <summary>
	/// Keeps _reloading set for tm seconds so IsReadyForUse refuses the weapon during the reload.
	/// </summary>
	private IEnumerator WaitReload(float tm) {
		_reloading = true;
		yield return new WaitForSeconds(tm);
		_reloading = false;
	}
	
	protected void onFireWeapon() {
		TriggerWeaponFire();
	}
	
	protected void onReloadWeapon(float reloadTime) {
		// A zero or negative reload time skips the wait, but the reload trigger still fires.
		if(reloadTime > 0) {
			StartCoroutine(WaitReload(reloadTime));
		}
		TriggerWeaponReload(reloadTime);
	}
	
	protected void onOutOfAmmo() {
		TriggerWeaponOutOfAmmo();
		
		// With requiresAmmoInventory and no suitable pack, this automatic reload does nothing.
		if(ammoAutoReload) {
			WeaponReload();
		}
	}
	
	protected void onBeginWeapon() {
		TriggerUseBegin();
	}
	
	protected void onEndWeapon() {
		TriggerUseEnd();
	}
	
	/// <summary>
	/// Each Trigger method starts its behavior tree first, then raises the C# event if it has
	/// subscribers.
	/// </summary>
	protected void TriggerChangeOwner(CharacterControl cc) {
		StartBehavior(onChangeOwner);
		if(OnChangeOwner != null) {
			OnChangeOwner(cc);
		}
	}
	
	protected void TriggerUseBegin() {
		StartBehavior(onUseBegin);
		if(OnUseBegin != null) {
			OnUseBegin();
		}
	}
	
	protected void TriggerUseEnd() {
		StartBehavior(onUseEnd);
		if(OnUseEnd != null) {
			OnUseEnd();
		}
	}
	
	protected void TriggerWeaponFire() {
		StartBehavior(onWeaponFire);
		if(OnWeaponFire != null) {
			OnWeaponFire();
		}
	}
	
	protected void TriggerWeaponReload(float reloadTime) {
		StartBehavior(onWeaponReload);
		if(OnWeaponReload != null) {
			OnWeaponReload(reloadTime);
		}
	}
	
	protected void TriggerWeaponDraw() {
		StartBehavior(onWeaponDraw);
		if(OnWeaponDraw != null) {
			OnWeaponDraw();
		}
	}
	
	protected void TriggerWeaponHolster() {
		StartBehavior(onWeaponHolster);
		if(OnWeaponHolster != null) {
			OnWeaponHolster();
		}
	}
	
	protected void TriggerWeaponOutOfAmmo()
	{
		StartBehavior(onWeaponOutOfAmmo);
		if(OnWeaponOutOfAmmo != null) {
			OnWeaponOutOfAmmo();
		}
	}
	
	protected void TriggerConsumeAmmo()
	{
		StartBehavior(onConsumeAmmo);
		if(OnConsumeAmmo != null) {
			OnConsumeAmmo();
		}
		
		if(destroyWhenConsumed) {
			Destroy(gameObject);
		}
	}
	
	protected void TriggerCooldown(float cooldownTime) {
		StartBehavior(onCooldown);
		if(OnCooldown != null) {
			OnCooldown(cooldownTime);
		}
	}
	
	
	/// <summary>
	/// Copies the item state into the tree under the m. names that editorCreateBehavior creates,
	/// then enables the tree. Generic-only and weapon-only values are set only for those kinds.
	/// Owner and target are written as null when absent, so a reused tree does not keep the
	/// previous objects.
	/// </summary>
	protected void StartBehavior(BehaviorTree bt) {
		if(bt == null) {
			return;
		}
		
		BTUtil.SetGameObject(bt, "m.item", gameObject);
		
		BTUtil.SetString(bt, "m.id", id);
		BTUtil.SetString(bt, "m.group", group);
		BTUtil.SetInt(bt,	 "m.type", (int)type);
		
		if(_owner) {
			BTUtil.SetGameObject(bt, "m.owner", _owner.gameObject);
		} else {
			BTUtil.SetGameObject(bt, "m.owner", null);
		}
		
		BTUtil.SetGameObject(bt, "m.target", _target);
		BTUtil.SetVector3(bt, "m.uiHitpoint", _uiHitpoint);
		
		if(IsGeneric()) {
			BTUtil.SetFloat(bt,  "m.duration", duration);
			BTUtil.SetFloat(bt,  "m.range", range);
			BTUtil.SetFloat(bt,  "m.cooldown", cooldown);
			BTUtil.SetFloat(bt,  "m.level", level);
			
			BTUtil.SetInt(bt,  "m.useLimit", useLimit);
			BTUtil.SetInt(bt,  "m.useCount", _useCount);
		}
		
		if(IsWeapon()) {
			if(weaponObject) {
				BTUtil.SetGameObject(bt, "m.weapon.weaponObject", weaponObject.gameObject);
			} else {
				BTUtil.SetGameObject(bt, "m.weapon.weaponObject", null);
			}
			BTUtil.SetFloat(bt,  "m.weapon.useDuration", useDuration);
		}
		
		if(IsWeapon() || IsAmmoPack()) {
			BTUtil.SetString(bt, "m.weapon.ammoType", ammoType);
		}
		
		bt.EnableBehavior();
	}

	/// <summary>
	/// Adds a new BehaviorTree to this object with an empty shared variable of the right type for
	/// each name StartBehavior can set.
	/// </summary>
	void editorCreateBehavior() {
		BehaviorTree bt = gameObject.AddComponent<BehaviorTree>();
		bt.SetVariable("m.item", new SharedGameObject());
		bt.SetVariable("m.id", new SharedString());
		bt.SetVariable("m.group", new SharedString());
		bt.SetVariable("m.type", new SharedInt());
		bt.SetVariable("m.owner", new SharedGameObject());
		bt.SetVariable("m.target", new SharedGameObject());
		bt.SetVariable("m.uiHitpoint", new SharedVector3());
		bt.SetVariable("m.duration", new SharedFloat());
		bt.SetVariable("m.range", new SharedFloat());
		bt.SetVariable("m.cooldown", new SharedFloat());
		bt.SetVariable("m.level", new SharedFloat());
		bt.SetVariable("m.useLimit", new SharedInt());
		bt.SetVariable("m.useCount", new SharedInt());
		bt.SetVariable("m.weapon.weaponObject", new SharedGameObject());
		bt.SetVariable("m.weapon.useDuration", new SharedFloat());
		bt.SetVariable("m.weapon.ammoType", new SharedString());
	}
	
	
	/// <summary>
	/// Event signatures take no argument, a float such as reload or cooldown seconds, or the new
	/// owner, which may be null.
	/// </summary>
	public delegate void CharacterItemEvent();
	public delegate void CharacterItemWithParamEvent(float val);
	public delegate void CharacterItemChangeOwnerEvent(CharacterControl owner);
}
