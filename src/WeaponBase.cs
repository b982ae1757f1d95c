using UnityEngine;

/// <summary>
/// Base for weapons, tracking whether the weapon is in use and raising fire, reload, out-of-ammo
/// and begin/end-use events for subclasses and listeners.
/// </summary>
public abstract class WeaponBase : WeaponKitBase {

    public delegate void WeaponEvent();
    public delegate void WeaponWithParamEvent(float val);
    public event WeaponEvent OnWeaponFire;
    public event WeaponWithParamEvent OnWeaponReload;
    public event WeaponEvent OnWeaponOutOfAmmo;
    public event WeaponEvent OnWeaponBeginUse;
    public event WeaponEvent OnWeaponEndUse;

    private bool inUse;

    public abstract void Reload();
    public abstract float GetReloadTime();
    public abstract int GetCurrentAmmo();
    public abstract int GetMaxAmmo();

    public void OnUserTarget(GameObject target, Vector3 uiHitPoint) {
    }

    public void UseWeapon(bool useOn) {
        // Begin and end events fire only when the in-use state actually changes, so calling this
        // twice with the same value raises nothing.
        if(inUse != useOn) {
            if(inUse) {
                if(OnWeaponEndUse != null) OnWeaponEndUse();
            } else {
                if(OnWeaponBeginUse != null) OnWeaponBeginUse();
            }
        }
        inUse = useOn;
    }
    public bool IsWeaponInUse() {
        return inUse;
    }
    public void WeaponOn() {
        UseWeapon(true);
    }
    public void WeaponOff() {
        UseWeapon(false);
    }

    /// <summary>
    /// Each notify helper checks for subscribers first, so raising an event with no listeners does
    /// nothing.
    /// </summary>
    protected void NotifyWeaponFireEvent() {
        if(OnWeaponFire != null) OnWeaponFire();
    }
    protected void NotifyWeaponReloadEvent(float reloadTime) {
        if(OnWeaponReload != null) OnWeaponReload(reloadTime);
    }
    protected void NotifyWeaponOutOfAmmoEvent() {
        if(OnWeaponOutOfAmmo != null) OnWeaponOutOfAmmo();
    }
}
