/*
 * Runs the per-step updates for traffic cars, damaged parts and blob shadows from one scene
 * object. Each fixed physics step updates every registered traffic car and then the damaged parts.
 * After each frame's updates, it runs the damage update and refreshes every blob shadow.
 */
using UnityEngine;

public class PhysicsUpdator : MonoBehaviour
{
    public static PhysicsUpdator instance {get;private set;}
    void Start()
    {
        // If an instance is already registered, only this component is destroyed, and the first
        // one stays the shared instance.
        if(instance)
        {
            Destroy(this);
            return;
        }
        instance = this;
    }
    public AnimationCurve TorqueCurve;
    public AnimationCurve LaterGearCurve;
    public AnimationCurve GripCurve;
    [Header("Layermasks")]
    public LayerMask PlayerRacerCollisionLayers;
    public LayerMask PoliceCollisionLayers;
    public LayerMask RacerAvoidanceLayers;
    void FixedUpdate()
    {
        for (int i = 0; i < TrafficCar.allCars.Count; i++)
        {
            TrafficCar.allCars[i].PhysicsUpdate();
        }
        DamageParts.PhysicsUpdate();
    }

    void LateUpdate()
    {
        DamageParts.update();
        for (int i = 0; i < BlobShadow.Shadows.Count; i++)
        {
            BlobShadow.Shadows[i].ShadowUpdate();
        }
    }
}
