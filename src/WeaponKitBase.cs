/*
 * Shared weapon helpers that other components inherit. The hit routines find the struck object,
 * filter it by tag, and then either send it an OnWeaponHit message or pass impact and blast work
 * to GameManager.instance. Raycast hit detection finds the character root of whatever was struck.
 * For characters with detailed colliders, it casts again to report the body-part collider instead
 * of the root. The barrel helpers use a WeaponBarrelFunction on the same object to add recoil or
 * set its weapon reference, and do nothing when that component is absent.
 */
using UnityEngine;


/////////////////////////////////////////////////////////////
/// 히트관련 및 오브젝트 제어 함수들의 클래스 *Base 상속
//////////////////////////////////////////////////////////////

public class WeaponKitBase : MonoBehaviour
{
	// 대미지 타입

	public enum BulletKind
	{
		Normal,
		Explosive,
		ExplosiveOnlyTarget
	}

	// 물리 없이 대미지만 처리 
	public void HitNoForce( Rigidbody target, int damage, string[] tags )
	{
		if (target == null) return;

		// Damage goes to the character root when the body belongs to a character, and otherwise to
		// the body's own object.
		GameObject go = GetOuterObject(target);

		if( go && TagCheck(tags,go) )
		{
			go.SendMessage("OnWeaponHit",damage, SendMessageOptions.DontRequireReceiver);
		}
	}

	// 임팩트 처리 
	public void HitExplosionOnTarget( Collider col, string[] tags, float power, float radius, Vector3 position, int damage )
	{
		// An impact is applied only when the collider has a Rigidbody and a matching tag; any
		// other collider is skipped without notice.
		if( col && col.GetComponent<Rigidbody>() && TagCheck(tags,col.gameObject) )
		{
			// Hit impact
			GameManager.instance.HitImpactObject( col.GetComponent<Rigidbody>(), power, radius, position, damage );
		}
	}

	// 타격 범위에 충격파 
	public void HitExplosion( string[] tags, float power, float radius, Vector3 position, int damageFar, int damageNear )
	{
		GameManager.instance.Explosion( power, radius, position, tags, damageFar, damageNear );	
	}
  
	public bool TagCheck( string[] tags, GameObject go )
	{
		// A null or empty tag list matches every object, so passing no tags hits everything.
		if(tags == null) return true;
		if(tags.Length == 0) return true;
		foreach(string tag in tags)
		{
			if(go.CompareTag(tag)) return true;
		}

		return false;
	}
	
	// 외부 오브젝트 찾기 
	protected GameObject GetOuterObject( Rigidbody rb )
	{
		CharacterControl character = CharacterUtil.GetCharacterRoot(rb.gameObject);

		if( character ) return character.gameObject;
		
		return rb.gameObject;
	}
  
    // 히트 판정 탐색 
    public bool CheckRaycastHit(Vector3 startPos, Vector3 direction, float length, out RaycastHit hit)
    {
        Collider col = null;
        bool bRtn = false;
        if (Physics.Raycast(startPos, direction, out hit, length))
        {
            col = hit.collider;
            bRtn = true;
            CharacterControl character = CharacterUtil.GetCharacterRoot(col.gameObject);

            if (character)
            {
                if (character.complexCollidersEnabled)
                {
                    // Only a hit on the root's own collider is cast again; a ray that already
                    // struck a child part keeps that hit.
                    if (col.gameObject == character.gameObject)
                    {
                        // If the second cast finds no part, the result becomes false and hit holds
                        // a default value, even though the first ray struck something.
                        bRtn = RaycastComplexCharacterCollider(startPos, direction, length, out hit);
                        
                        if (bRtn)
                        {
                            Debug.Log("HIT COMPLEX COLLDER: " + hit.collider.gameObject.name);
                        }
                        else
                        {
                            Debug.Log("**MISSED** COMPLEX COLLDER: " + col.gameObject.name);
                        }
                    }
                    else
                    {
                        Debug.Log("**DIRECT ** HIT COMPLEX COLLDER: " + hit.collider.gameObject.name);
                    }
                }
                else
                {
                    Debug.Log("HIT SIMPLE COLLDER: " + col.gameObject.name);
                }
            }
        }

        return bRtn;
    }

    protected bool RaycastComplexCharacterCollider(Vector3 startPos, Vector3 direction, float length, out RaycastHit hit)
    {
        CharacterControl character = null;
        hit = new RaycastHit();
        // Every collider along the ray is gathered so that the root's collider can be passed over.
        RaycastHit[] hitArray = Physics.RaycastAll(startPos, direction, length);
        if (hitArray != null)
        {
            System.Array.Sort(hitArray, (a, b) => a.distance.CompareTo(b.distance));
            foreach (RaycastHit aHit in hitArray)
            {
                // Colliders that carry CharacterControl, which are the roots, are skipped. The
                // nearest remaining entry that resolves to any character is returned, and that need
                // not be the character the caller found.
                if (aHit.collider.gameObject.GetComponent<CharacterControl>() == null)
                {
                    character = CharacterUtil.GetCharacterRoot(aHit.collider.gameObject);
                    if (character)
                    {
                        hit = aHit;
                        return true;
                    }
                }
            }
        }
        return false;
    }
    
	// 총열 반동 값 누적 
	public void BarrelRecoil(int RecoilValueOrder)
	{
		if(transform.gameObject.GetComponent("WeaponBarrelFunction"))
		{
			WeaponBarrelFunction BarrelFunction = transform.GetComponent<WeaponBarrelFunction>();
	
			// RecoilValueOrder indexes RecoilValue, so it must fall within that array's bounds;
			// each call adds one RecoilForce step.
			BarrelFunction.RecoilValue[RecoilValueOrder] += BarrelFunction.RecoilForce;
		}
	}

	// 총열에 무기 참조 설정 
	public void BarrelRotateSetWeapon(WeaponBase gunRef)
	{
		if(transform.gameObject.GetComponent("WeaponBarrelFunction"))
		{
			WeaponBarrelFunction BarrelFunction = transform.GetComponent<WeaponBarrelFunction>();
			
			BarrelFunction.refGun = gunRef;
		}
	}

}
