/*
 * Swings one randomly chosen hinge of a car part open in proportion to the health lost on one side
 * of the car, with a small oscillation and a reaction to changes in the car's speed along that
 * side. Each enabled part registers itself in a shared static list, and the static update and
 * PhysicsUpdate methods drive every registered part, since the component has no per-frame callback
 * of its own. PhysicsUpdate samples CarDamage.localVelocity on the side's axis and stores its
 * change, which the next Animate turns into a push that closes or flings the hinge. TempRepair and
 * RevertTempRepair save, zero and restore hinge angles as a pair.
 */
using UnityEngine;
using System.Collections.Generic;


public class DamageParts : MonoBehaviour {
    /// <summary>
    /// Degrees per second the hinge eases toward its target; at 90 and a 0.02 s step it moves at
    /// most 1.8 degrees per axis per call.
    /// </summary>
    public float movementSpeed=90;
    /// <summary>
    /// Health a side may lose before the hinge moves; while health is above maxHealth minus this
    /// value, Animate holds the hinge at zero.
    /// </summary>
    public float damageThreshold=100;
    /// <summary>
    /// Per-hinge angle limits in degrees, indexed in step with possibleHinges; Awake reads the
    /// entry matching the chosen hinge, so possibleHinges needs at least one entry and each array
    /// at least as many entries as it.
    /// </summary>
    public float[] maxXRot;
    public float[] maxYRot;
    public float[] maxZRot;
    public Transform[] possibleHinges;
    /// <summary>
    /// Side of the car this part belongs to; it selects both the CarDamage health pair and the
    /// localVelocity axis (front +z, back −z, right +x, left −x, top +y).
    /// </summary>
    [SerializeField]
    public enum m_DamageNormal{
        front,
        back,
        left,
        right,
        top,
    }

    private CarDamage damage;
    public m_DamageNormal DamageNormal;
    private float targetXAngle;
    private float targetYAngle;
    private float targetZAngle;

    /// <summary>
    /// Scales the velocity change before Animate clamps it to −1..0.8; larger values make the hinge
    /// react to smaller speed changes.
    /// </summary>
    public float RotationFactor=2;

    /// <summary>
    /// The hinge picked in Awake and its three limits; only Awake assigns them.
    /// </summary>
    Transform m_Hinge;
    float m_maxX;
    float m_maxY;
    float m_maxZ;

	/// <summary>
	/// velocity is the side-axis speed from the latest PhysicsUpdate, velocityLastFrame the one
	/// before it, and diff their difference plus a small bias that Animate reads.
	/// </summary>
	protected float velocity;
	protected float diff;
	protected float velocityLastFrame;

    /// <summary>
    /// Random phase in 0..1 so parts on one car don't oscillate in step.
    /// </summary>
    private float randomAddition;

    /// <summary>
    /// Registry of enabled parts; OnEnable adds and OnDisable removes, so disabled parts are
    /// skipped by update and PhysicsUpdate.
    /// </summary>
    public static List<DamageParts> damageParts=new List<DamageParts>();

    void OnEnable(){
        damageParts.Add(this);
        randomAddition=Random.Range(0f,1f);
    }
	void OnDisable(){
		DamageParts.damageParts.Remove(this);
	}

    /// <summary>
    /// Animates every registered part once without touching velocity or diff.
    /// </summary>
    public static void update(){
        for(int i=0;i<damageParts.Count;i++){
            damageParts[i].Animate();
        }
    }

    /// <summary>
    /// When this runs in a physics step, Time.deltaTime inside Animate reads the fixed timestep.
    /// </summary>
    public static void PhysicsUpdate(){
        for(int i=0;i<damageParts.Count;i++){
		    // Animate runs before the new velocity is read, so it uses the diff stored by the
		    // previous call.
		    damageParts[i].Animate();
            switch(damageParts[i].DamageNormal){
                case m_DamageNormal.front:
                    damageParts[i].velocity=damageParts[i].damage.localVelocity.z;
                    break;
                case m_DamageNormal.back:
                    damageParts[i].velocity=-damageParts[i].damage.localVelocity.z;
                    break;
                case m_DamageNormal.right:
                    damageParts[i].velocity=damageParts[i].damage.localVelocity.x;
                    break;
                case m_DamageNormal.left:
                    damageParts[i].velocity=-damageParts[i].damage.localVelocity.x;
                    break;
                case m_DamageNormal.top:
                    damageParts[i].velocity=damageParts[i].damage.localVelocity.y;
                    break;
            }
            
            // Change since the last call plus 1% of the current velocity. Example: a front part
            // going from 10 to 4 gives −6 + 0.04 = −5.96, which Animate clamps to −1 and uses to
            // open the hinge to its full limit.
            damageParts[i].diff=(damageParts[i].velocity - damageParts[i].velocityLastFrame)+damageParts[i].velocity*0.01f;
            damageParts[i].velocityLastFrame=damageParts[i].velocity;
		}
    }


    /// <summary>
    /// Hinge angles saved by TempRepair; null means nothing is saved and RevertTempRepair does
    /// nothing.
    /// </summary>
    Vector3[] pivotRotations;

    public void TempRepair(){
        // Call once before each RevertTempRepair: a second call before reverting saves the already
        // zeroed angles.
        pivotRotations=new Vector3[possibleHinges.Length];

        for(int i=0;i<possibleHinges.Length;i++){
            // Every possible hinge is saved and zeroed, not only the chosen one.
            pivotRotations[i]=possibleHinges[i].localEulerAngles;
            possibleHinges[i].localEulerAngles=Vector3.zero;
        }
    }

    public void RevertTempRepair(){
        if(pivotRotations==null)
            return;
        for(int i=0;i<possibleHinges.Length;i++){
            possibleHinges[i].localEulerAngles=pivotRotations[i];
        }
        pivotRotations=null;
    }

    // Use this for initialization
    void Awake () {
        // Starting at this object, climbs the parent chain until a CarDamage turns up, logging an
        // error when the root is reached without one.
        if(damage==null){
            Transform tempTransform=transform;
            damage=transform.GetComponent<CarDamage>();
            while(!damage){
                tempTransform=tempTransform.parent;
                damage=tempTransform.GetComponent<CarDamage>();
                if(damage!=null)
                    break;
                if(!tempTransform.parent){
                    Debug.LogError("No Damage Script Found!");
                    break;
                }
            }
        }
        // Random.Range with ints excludes the upper bound, so index is a valid possibleHinges
        // index, and the same index picks the matching limits.
        int index =Random.Range(0,possibleHinges.Length);
        m_Hinge=possibleHinges[index];
        m_maxX=maxXRot[index];
        m_maxY=maxYRot[index];
        m_maxZ=maxZRot[index];

    }

    protected void Animate () {
		// While the game is paused (timeScale 0) the hinge keeps its current pose.
		if(Time.timeScale == 0){
			return;
		}
        // The five branches run the same steps and differ only in which CarDamage health pair they
        // read; the front branch carries the explanations.
        if(DamageNormal == m_DamageNormal.front){
            float health=damage.frontHealth;
            float maxHealth=damage.maxFrontHealth;

            // Example: maxHealth 1000 and damageThreshold 100 keep the hinge at zero while health
            // is above 900.
            if(health> maxHealth-damageThreshold){
                m_Hinge.localEulerAngles=Vector3.zero;
                return;
            }

            // Share of health lost: health 800 of 1000 gives 0.2. Once past the threshold it
            // starts at damageThreshold/maxHealth (0.1 in that example), not at 0.
            float factor=1-health/maxHealth;

            // Limits for this health: with m_maxX 60 and factor 0.2 the hinge may open 12 degrees
            // on X.
            float setXRot=factor*m_maxX;
            float setYRot=factor*m_maxY;
            float setZRot=factor*m_maxZ;

            // Positive diff (speeding up along the side's axis) drives bdiff toward 0.8, and
            // negative diff drives it toward −1.
            float bdiff=Mathf.Clamp(diff*RotationFactor,-1f,0.8f);

            // PingPong over length 1 with time doubled gives a triangle wave from 0 to 1 and back
            // once a second; SmoothStep rounds off its turns.
            float OcillationFactor=Mathf.PingPong(Time.time*2+randomAddition,1);

            OcillationFactor=Mathf.SmoothStep(0,1,OcillationFactor);

		    // Opening share of the limit. With bdiff 0 it sits between 0.6 and 0.7, and at bdiff
		    // 0.8 between 0.2 and 0.3. At bdiff −1 the sum exceeds 1 and is clamped to 1, so the
		    // hinge heads for the full limit.
		    OcillationFactor=Mathf.Clamp01(((-bdiff)+1.2f)/2+OcillationFactor*0.1f);

            // Targets lie between 0 and the limit on each axis because the share is in 0..1.
            targetXAngle=OcillationFactor*setXRot;
            targetYAngle=OcillationFactor*setYRot;
            targetZAngle=OcillationFactor*setZRot;

            // localEulerAngles reports each angle in 0..360, so the current angles are made signed
            // before comparing them with targets that may be negative.
            Vector3 targetRot=m_Hinge.localEulerAngles;

            float holderX=targetRot.x;
            
            if(holderX>180){
                // Example: 350 becomes −10, so a hinge opened 10 degrees the negative way compares
                // correctly with a negative target.
                holderX-=360;
            }
            
            // Steps toward the target by at most movementSpeed*deltaTime and stops on it rather
            // than overshooting; after landing on the target the opposite test is false, so only
            // one step is taken.
            if(holderX<targetXAngle){
                holderX+= movementSpeed*Time.deltaTime;
                if(holderX>targetXAngle){
                    holderX=targetXAngle;
                }
            }
            
            if(holderX>targetXAngle){
                holderX-= movementSpeed*Time.deltaTime;
                if(holderX<targetXAngle){
                    holderX=targetXAngle;
                }
            }

            // A hinge already past the current limit for its sign jumps back to the limit at once
            // instead of easing; a zero limit applies no cap here.
            if(setXRot>0){
                if(holderX>setXRot){
                    holderX=setXRot;
                }
            }
            else if(setXRot<0){
                if(holderX<setXRot){
                    holderX=setXRot;
                }
            }

            // Y repeats the X steps: make signed, step toward the target, cap at the limit.
            float holderY=targetRot.y;
            
            if(holderY>180){
                holderY-=360;
            }
            
            if(holderY<targetYAngle){
                holderY+= movementSpeed*Time.deltaTime;
                if(holderY>targetYAngle){
                    holderY=targetYAngle;
                }
            }

            if(holderY>targetYAngle){
                holderY-= movementSpeed*Time.deltaTime;
                if(holderY<targetYAngle){
                    holderY=targetYAngle;
                }
            }

            if(setYRot>0){
                if(holderY>setYRot){
                    holderY=setYRot;
                }
            }
            else if(setYRot<0){
                if(holderY<setYRot){
                    holderY=setYRot;
                }
            }

            // Z repeats the same steps as X and Y.
            float holderZ=targetRot.z;
            
            if(holderZ>180){
                holderZ-=360;
            }
            
            if(holderZ<targetZAngle){
                holderZ+= movementSpeed*Time.deltaTime;
                if(holderZ>targetZAngle){
                    holderZ=targetZAngle;
                }
            }
            
            if(holderZ>targetZAngle){
                holderZ-= movementSpeed*Time.deltaTime;
                if(holderZ<targetZAngle){
                    holderZ=targetZAngle;
                }
            }

            if(setZRot>0){
                if(holderZ>setZRot){
                    holderZ=setZRot;
                }
            }
            else if(setZRot<0){
                if(holderZ<setZRot){
                    holderZ=setZRot;
                }
            }

            // All three angles are written together; Unity stores them as a rotation, so the next
            // read comes back in 0..360 again.
            m_Hinge.localEulerAngles= new Vector3(holderX,holderY,holderZ);

        }
        else if(DamageNormal == m_DamageNormal.back){
            // Back side: same steps using backHealth and maxBackHealth.
            float health=damage.backHealth;
            float maxHealth=damage.maxBackHealth;

            if(health> maxHealth-damageThreshold){
                m_Hinge.localEulerAngles=Vector3.zero;
                return;
            }

            float factor=1-health/maxHealth;

            float setXRot=factor*m_maxX;
            float setYRot=factor*m_maxY;
            float setZRot=factor*m_maxZ;

            float bdiff=Mathf.Clamp(diff*RotationFactor,-1f,0.8f);

            float OcillationFactor=Mathf.PingPong(Time.time*2+randomAddition,1);

            OcillationFactor=Mathf.SmoothStep(0,1,OcillationFactor);

		    OcillationFactor=Mathf.Clamp01(((-bdiff)+1.2f)/2+OcillationFactor*0.1f);

            targetXAngle=OcillationFactor*setXRot;
            targetYAngle=OcillationFactor*setYRot;
            targetZAngle=OcillationFactor*setZRot;

            Vector3 targetRot=m_Hinge.localEulerAngles;

            float holderX=targetRot.x;
            
            if(holderX>180){
                holderX-=360;
            }
            
            if(holderX<targetXAngle){
                holderX+= movementSpeed*Time.deltaTime;
                if(holderX>targetXAngle){
                    holderX=targetXAngle;
                }
            }
            
            if(holderX>targetXAngle){
                holderX-= movementSpeed*Time.deltaTime;
                if(holderX<targetXAngle){
                    holderX=targetXAngle;
                }
            }

            if(setXRot>0){
                if(holderX>setXRot){
                    holderX=setXRot;
                }
            }
            else if(setXRot<0){
                if(holderX<setXRot){
                    holderX=setXRot;
                }
            }

            float holderY=targetRot.y;
            
            if(holderY>180){
                holderY-=360;
            }
            
            if(holderY<targetYAngle){
                holderY+= movementSpeed*Time.deltaTime;
                if(holderY>targetYAngle){
                    holderY=targetYAngle;
                }
            }

            if(holderY>targetYAngle){
                holderY-= movementSpeed*Time.deltaTime;
                if(holderY<targetYAngle){
                    holderY=targetYAngle;
                }
            }

            if(setYRot>0){
                if(holderY>setYRot){
                    holderY=setYRot;
                }
            }
            else if(setYRot<0){
                if(holderY<setYRot){
                    holderY=setYRot;
                }
            }

            float holderZ=targetRot.z;
            
            if(holderZ>180){
                holderZ-=360;
            }
            
            if(holderZ<targetZAngle){
                holderZ+= movementSpeed*Time.deltaTime;
                if(holderZ>targetZAngle){
                    holderZ=targetZAngle;
                }
            }
            
            if(holderZ>targetZAngle){
                holderZ-= movementSpeed*Time.deltaTime;
                if(holderZ<targetZAngle){
                    holderZ=targetZAngle;
                }
            }

            if(setZRot>0){
                if(holderZ>setZRot){
                    holderZ=setZRot;
                }
            }
            else if(setZRot<0){
                if(holderZ<setZRot){
                    holderZ=setZRot;
                }
            }

            m_Hinge.localEulerAngles= new Vector3(holderX,holderY,holderZ);
        }
        else if(DamageNormal == m_DamageNormal.right){
            // Right side: same steps using rightHealth and maxRightHealth.
            float health=damage.rightHealth;
            float maxHealth=damage.maxRightHealth;

            if(health> maxHealth-damageThreshold){
                m_Hinge.localEulerAngles=Vector3.zero;
                return;
            }

            float factor=1-health/maxHealth;

            float setXRot=factor*m_maxX;
            float setYRot=factor*m_maxY;
            float setZRot=factor*m_maxZ;

            float bdiff=Mathf.Clamp(diff*RotationFactor,-1f,0.8f);

            float OcillationFactor=Mathf.PingPong(Time.time*2+randomAddition,1);

            OcillationFactor=Mathf.SmoothStep(0,1,OcillationFactor);

		    OcillationFactor=Mathf.Clamp01(((-bdiff)+1.2f)/2+OcillationFactor*0.1f);

            targetXAngle=OcillationFactor*setXRot;
            targetYAngle=OcillationFactor*setYRot;
            targetZAngle=OcillationFactor*setZRot;

            Vector3 targetRot=m_Hinge.localEulerAngles;

            float holderX=targetRot.x;
            
            if(holderX>180){
                holderX-=360;
            }
            
            if(holderX<targetXAngle){
                holderX+= movementSpeed*Time.deltaTime;
                if(holderX>targetXAngle){
                    holderX=targetXAngle;
                }
            }
            
            if(holderX>targetXAngle){
                holderX-= movementSpeed*Time.deltaTime;
                if(holderX<targetXAngle){
                    holderX=targetXAngle;
                }
            }

            if(setXRot>0){
                if(holderX>setXRot){
                    holderX=setXRot;
                }
            }
            else if(setXRot<0){
                if(holderX<setXRot){
                    holderX=setXRot;
                }
            }

            float holderY=targetRot.y;
            
            if(holderY>180){
                holderY-=360;
            }
            
            if(holderY<targetYAngle){
                holderY+= movementSpeed*Time.deltaTime;
                if(holderY>targetYAngle){
                    holderY=targetYAngle;
                }
            }

            if(holderY>targetYAngle){
                holderY-= movementSpeed*Time.deltaTime;
                if(holderY<targetYAngle){
                    holderY=targetYAngle;
                }
            }

            if(setYRot>0){
                if(holderY>setYRot){
                    holderY=setYRot;
                }
            }
            else if(setYRot<0){
                if(holderY<setYRot){
                    holderY=setYRot;
                }
            }

            float holderZ=targetRot.z;
            
            if(holderZ>180){
                holderZ-=360;
            }
            
            if(holderZ<targetZAngle){
                holderZ+= movementSpeed*Time.deltaTime;
                if(holderZ>targetZAngle){
                    holderZ=targetZAngle;
                }
            }
            
            if(holderZ>targetZAngle){
                holderZ-= movementSpeed*Time.deltaTime;
                if(holderZ<targetZAngle){
                    holderZ=targetZAngle;
                }
            }

            if(setZRot>0){
                if(holderZ>setZRot){
                    holderZ=setZRot;
                }
            }
            else if(setZRot<0){
                if(holderZ<setZRot){
                    holderZ=setZRot;
                }
            }

            m_Hinge.localEulerAngles= new Vector3(holderX,holderY,holderZ);
        }
        
        else if(DamageNormal == m_DamageNormal.left){
            // Left side: same steps using leftHealth and maxLeftHealth.
            float health=damage.leftHealth;
            float maxHealth=damage.maxLeftHealth;

            if(health> maxHealth-damageThreshold){
                m_Hinge.localEulerAngles=Vector3.zero;
                return;
            }

            float factor=1-health/maxHealth;

            float setXRot=factor*m_maxX;
            float setYRot=factor*m_maxY;
            float setZRot=factor*m_maxZ;

            float bdiff=Mathf.Clamp(diff*RotationFactor,-1f,0.8f);

            float OcillationFactor=Mathf.PingPong(Time.time*2+randomAddition,1);

            OcillationFactor=Mathf.SmoothStep(0,1,OcillationFactor);

		    OcillationFactor=Mathf.Clamp01(((-bdiff)+1.2f)/2+OcillationFactor*0.1f);

            targetXAngle=OcillationFactor*setXRot;
            targetYAngle=OcillationFactor*setYRot;
            targetZAngle=OcillationFactor*setZRot;

            Vector3 targetRot=m_Hinge.localEulerAngles;

            float holderX=targetRot.x;
            
            if(holderX>180){
                holderX-=360;
            }
            
            if(holderX<targetXAngle){
                holderX+= movementSpeed*Time.deltaTime;
                if(holderX>targetXAngle){
                    holderX=targetXAngle;
                }
            }
            
            if(holderX>targetXAngle){
                holderX-= movementSpeed*Time.deltaTime;
                if(holderX<targetXAngle){
                    holderX=targetXAngle;
                }
            }

            if(setXRot>0){
                if(holderX>setXRot){
                    holderX=setXRot;
                }
            }
            else if(setXRot<0){
                if(holderX<setXRot){
                    holderX=setXRot;
                }
            }

            float holderY=targetRot.y;
            
            if(holderY>180){
                holderY-=360;
            }
            
            if(holderY<targetYAngle){
                holderY+= movementSpeed*Time.deltaTime;
                if(holderY>targetYAngle){
                    holderY=targetYAngle;
                }
            }

            if(holderY>targetYAngle){
                holderY-= movementSpeed*Time.deltaTime;
                if(holderY<targetYAngle){
                    holderY=targetYAngle;
                }
            }

            if(setYRot>0){
                if(holderY>setYRot){
                    holderY=setYRot;
                }
            }
            else if(setYRot<0){
                if(holderY<setYRot){
                    holderY=setYRot;
                }
            }

            float holderZ=targetRot.z;
            
            if(holderZ>180){
                holderZ-=360;
            }
            
            if(holderZ<targetZAngle){
                holderZ+= movementSpeed*Time.deltaTime;
                if(holderZ>targetZAngle){
                    holderZ=targetZAngle;
                }
            }
            
            if(holderZ>targetZAngle){
                holderZ-= movementSpeed*Time.deltaTime;
                if(holderZ<targetZAngle){
                    holderZ=targetZAngle;
                }
            }

            if(setZRot>0){
                if(holderZ>setZRot){
                    holderZ=setZRot;
                }
            }
            else if(setZRot<0){
                if(holderZ<setZRot){
                    holderZ=setZRot;
                }
            }

            m_Hinge.localEulerAngles= new Vector3(holderX,holderY,holderZ);
        }
        
        else{
            // Any value not matched above, which for this enum is top, reads topHealth and
            // maxTopHealth.
            float health=damage.topHealth;
            float maxHealth=damage.maxTopHealth;

            if(health> maxHealth-damageThreshold){
                m_Hinge.localEulerAngles=Vector3.zero;
                return;
            }

            float factor=1-health/maxHealth;

            float setXRot=factor*m_maxX;
            float setYRot=factor*m_maxY;
            float setZRot=factor*m_maxZ;

            float bdiff=Mathf.Clamp(diff*RotationFactor,-1f,0.8f);

            float OcillationFactor=Mathf.PingPong(Time.time*2+randomAddition,1);

            OcillationFactor=Mathf.SmoothStep(0,1,OcillationFactor);

		    OcillationFactor=Mathf.Clamp01(((-bdiff)+1.2f)/2+OcillationFactor*0.1f);

            targetXAngle=OcillationFactor*setXRot;
            targetYAngle=OcillationFactor*setYRot;
            targetZAngle=OcillationFactor*setZRot;

            Vector3 targetRot=m_Hinge.localEulerAngles;

            float holderX=targetRot.x;
            
            if(holderX>180){
                holderX-=360;
            }
            
            if(holderX<targetXAngle){
                holderX+= movementSpeed*Time.deltaTime;
                if(holderX>targetXAngle){
                    holderX=targetXAngle;
                }
            }
            
            if(holderX>targetXAngle){
                holderX-= movementSpeed*Time.deltaTime;
                if(holderX<targetXAngle){
                    holderX=targetXAngle;
                }
            }

            if(setXRot>0){
                if(holderX>setXRot){
                    holderX=setXRot;
                }
            }
            else if(setXRot<0){
                if(holderX<setXRot){
                    holderX=setXRot;
                }
            }

            float holderY=targetRot.y;
            
            if(holderY>180){
                holderY-=360;
            }
            
            if(holderY<targetYAngle){
                holderY+= movementSpeed*Time.deltaTime;
                if(holderY>targetYAngle){
                    holderY=targetYAngle;
                }
            }

            if(holderY>targetYAngle){
                holderY-= movementSpeed*Time.deltaTime;
                if(holderY<targetYAngle){
                    holderY=targetYAngle;
                }
            }

            if(setYRot>0){
                if(holderY>setYRot){
                    holderY=setYRot;
                }
            }
            else if(setYRot<0){
                if(holderY<setYRot){
                    holderY=setYRot;
                }
            }

            float holderZ=targetRot.z;
            
            if(holderZ>180){
                holderZ-=360;
            }
            
            if(holderZ<targetZAngle){
                holderZ+= movementSpeed*Time.deltaTime;
                if(holderZ>targetZAngle){
                    holderZ=targetZAngle;
                }
            }
            
            if(holderZ>targetZAngle){
                holderZ-= movementSpeed*Time.deltaTime;
                if(holderZ<targetZAngle){
                    holderZ=targetZAngle;
                }
            }

            if(setZRot>0){
                if(holderZ>setZRot){
                    holderZ=setZRot;
                }
            }
            else if(setZRot<0){
                if(holderZ<setZRot){
                    holderZ=setZRot;
                }
            }

            m_Hinge.localEulerAngles= new Vector3(holderX,holderY,holderZ);
        }


    }

}
