/*
 * Deactivates a set of GameObjects once one side of the car has lost more than DamageThreshold
 * health, and reactivates them on Repair. The health comes from a CarDamage found on this object
 * or a parent. The side is chosen with the same enum DamageParts uses, and the check runs every
 * physics step.
 */
using UnityEngine;

public class DisableOnDamage : MonoBehaviour {
    public CarDamage Damage;
    public DamageParts.m_DamageNormal DamageNormal;
    public GameObject[] disable;

    float health;
    float maxHealth;
    public float DamageThreshold;

    /// <summary>
    /// Reactivates every listed object; if the side's health is still below the threshold, the next
    /// FixedUpdate deactivates them again.
    /// </summary>
    public void Repair(){
        for(int i=0;i<disable.Length;i++){
            disable[i].SetActive(true);
        }
    }

	// Use this for initialization
	void Start () {
	    // When none is assigned in the Inspector, climbs the parent chain for a CarDamage, logging
	    // an error at the root.
	    if(Damage==null){
            Transform tempTransform=transform;
            Damage=transform.GetComponent<CarDamage>();
            while(!Damage){
                tempTransform=tempTransform.parent;
                Damage=tempTransform.GetComponent<CarDamage>();
                if(Damage!=null)
                    break;
                if(!tempTransform.parent){
                    Debug.LogError("No Damage Script Found!");
                    break;
                }
            }
        }
	}
	
    public void FixedUpdate(){
        if(DamageNormal == DamageParts.m_DamageNormal.front){
            health=Damage.frontHealth;
            maxHealth=Damage.maxFrontHealth;
            // Strictly below, so at exactly maxHealth minus DamageThreshold nothing is disabled.
            // Example: max 1000 and threshold 200 disable the objects once health drops under 800.
            if(health<maxHealth-DamageThreshold){
                DisableObjects();
            }
        }

        else if(DamageNormal == DamageParts.m_DamageNormal.back){
            health=Damage.backHealth;
            maxHealth=Damage.maxBackHealth;
            if(health<maxHealth-DamageThreshold){
                DisableObjects();
            }
        }
        else if(DamageNormal == DamageParts.m_DamageNormal.left){
            health=Damage.leftHealth;
            maxHealth=Damage.maxLeftHealth;
            if(health<maxHealth-DamageThreshold){
                DisableObjects();
            }
        }
        else if(DamageNormal == DamageParts.m_DamageNormal.right){
            health=Damage.rightHealth;
            maxHealth=Damage.maxRightHealth;
            if(health<maxHealth-DamageThreshold){
                DisableObjects();
            }
        }

        else{
            health=Damage.topHealth;
            maxHealth=Damage.maxTopHealth;
            if(health<maxHealth-DamageThreshold){
                DisableObjects();
            }
        }

    }

    private void DisableObjects(){
        for(int i=0;i<disable.Length;i++){
            disable[i].SetActive(false);
        }
    }


}
