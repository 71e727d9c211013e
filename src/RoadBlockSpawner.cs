/*
 * Builds roadblocks across a road at a traffic waypoint 300 to 400 units from the current camera,
 * using one of four layouts of cars, fences, concrete, heavy barriers or spikes, and allows one
 * roadblock at a time through canSpawn. Pieces come from static per-type pools when available and
 * are otherwise instantiated. Start pre-fills the car pool and sets the static instance that every
 * static wrapper uses, so those wrappers need Start to have run. A repeating CheckPositions call
 * returns the whole roadblock to the pools once the camera is over 400 units from TestPosition.
 * SaveRoadBlock and RestoreRoadBlock write and rebuild the pieces through PlayerPrefs using
 * matching key names.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoadBlockSpawner : MonoBehaviour
{
    public static RoadBlockSpawner instance { get; private set; }
    /// <summary>
    /// Layout passed to Spawn; each value selects one branch there.
    /// </summary>
    public enum RoadBlockType {Standard, Concrete, HeavyBlock, SpikeStrip};
    /// <summary>
    /// Layers hit by the sideways road-edge rays and by the downward ground-snap rays in Spawn.
    /// </summary>
    public LayerMask layermask;

    /// <summary>
    /// Car prefabs: Start pools copies of each, SpawnCar falls back to a random one, and
    /// RestoreRoadBlock matches saved names against their names.
    /// </summary>
    public GameObject[] CarObjects;
    public GameObject FenceObject;
    public GameObject Spikes;

    private GameObject Wall;

    /// <summary>
    /// Static pools of inactive pieces, one per piece type, shared by every spawner and emptied in
    /// Start; Pool adds to them and the Spawn* methods take from them.
    /// </summary>
    private static List<GameObject> RoadBlockCars = new List<GameObject>();
    private static List<GameObject> RoadBlockBarrierSmall = new List<GameObject>();
    private static List<GameObject> RoadBlockConcrete = new List<GameObject>();
    private static List<GameObject> RoadBlockBarrierLarge = new List<GameObject>();
    private static List<GameObject> RoadBlockSpikes = new List<GameObject>();
    /// <summary>
    /// Pieces of the current roadblock, by type. PoolRoadblock returns them to the pools and clears
    /// these lists, and SaveRoadBlock writes them out.
    /// </summary>
    private List<GameObject> SpawnedBarrierSmall = new List<GameObject>();
    protected List<GameObject> SpawnedCars = new List<GameObject>();
    private List<GameObject> SpawnedConcrete = new List<GameObject>();
    private List<GameObject> SpawnedBarrierLarge = new List<GameObject>();
    private List<GameObject> SpawnedSpikes = new List<GameObject>();

    /// <summary>
    /// False while a roadblock exists, after Spawn places one or RestoreRoadBlock rebuilds one;
    /// Spawn returns at once until PoolRoadblock sets it back to true.
    /// </summary>
    private bool canSpawn=true;

    /// <summary>
    /// Point that CheckPositions measures the camera distance from; set by Spawn for each layout,
    /// and saved and restored as RoadBlockCenter.
    /// </summary>
    private Vector3 TestPosition;

    /// <summary>
    /// Static wrapper; needs instance to have been set by Start.
    /// </summary>
    public static void saveRoadBlock()
    {
        RoadBlockSpawner.instance.SaveRoadBlock();
    }

    /// <summary>
    /// Writes a count key per type, then per-index keys for each piece. Cars and small barriers
    /// keep Euler angles and Rigidbody velocities. Concrete, large barriers and spikes store only
    /// position and forward vector, which RestoreRoadBlock passes back to the spawn methods.
    /// </summary>
    public void SaveRoadBlock()
    {
        PlayerPrefs.SetInt("RoadBlockCars", SpawnedCars.Count);
        for (int i = 0; i < SpawnedCars.Count; i++)
        {
            // Strips the "(Clone)" suffix Unity adds to instantiated objects, so the stored name
            // can equal a prefab name in CarObjects when restoring.
            PlayerPrefs.SetString("RoadBlockCarName_" + i, SpawnedCars[i].gameObject.name.Replace("(Clone)",string.Empty).Trim());
            ArrayPrefs.SetVector3("RoadBlockCarPosition_" + i, SpawnedCars[i].transform.position);
            ArrayPrefs.SetVector3("RoadBlockCarRotation_" + i, SpawnedCars[i].transform.eulerAngles);
            // Each saved car and small barrier needs a Rigidbody, since its velocities are read
            // here without a null check.
            Rigidbody rb = SpawnedCars[i].GetComponent<Rigidbody>();
            ArrayPrefs.SetVector3("RoadBlockCarVelocity_" + i, rb.velocity);
            ArrayPrefs.SetVector3("RoadBlockCarAngularVelocity_" + i, rb.angularVelocity);
        }

        PlayerPrefs.SetInt("RoadBlockBarrierSmall", SpawnedBarrierSmall.Count);
        for (int i = 0; i < SpawnedBarrierSmall.Count; i++)
        {
            ArrayPrefs.SetVector3("RoadBlockBarrierSmallPosition_" + i, SpawnedBarrierSmall[i].transform.position);
            ArrayPrefs.SetVector3("RoadBlockBarrierSmallRotation_" + i, SpawnedBarrierSmall[i].transform.eulerAngles);
            Rigidbody rb = SpawnedBarrierSmall[i].GetComponent<Rigidbody>();
            ArrayPrefs.SetVector3("RoadBlockBarrierSmallVelocity_" + i, rb.velocity);
            ArrayPrefs.SetVector3("RoadBlockBarrierSmallAngularVelocity_" + i, rb.angularVelocity);
        }

        PlayerPrefs.SetInt("RoadBlockConcrete", SpawnedConcrete.Count);
        for (int i = 0; i < SpawnedConcrete.Count; i++)
        {
            ArrayPrefs.SetVector3("RoadBlockConcretePosition_" + i, SpawnedConcrete[i].transform.position);
            // The forward vector is stored under the Rotation key; RestoreRoadBlock reads it back
            // as a forward direction, not as Euler angles.
            ArrayPrefs.SetVector3("RoadBlockConcreteRotation_" + i, SpawnedConcrete[i].transform.forward);
        }

        PlayerPrefs.SetInt("RoadBlockBarrierLarge", SpawnedBarrierLarge.Count);
        for (int i = 0; i < SpawnedBarrierLarge.Count; i++)
        {
            ArrayPrefs.SetVector3("RoadBlockBarrierLargePosition_" + i, SpawnedBarrierLarge[i].transform.position);
            ArrayPrefs.SetVector3("RoadBlockBarrierLargeRotation_" + i, SpawnedBarrierLarge[i].transform.forward);
        }

        PlayerPrefs.SetInt("RoadBlockSpikes", SpawnedSpikes.Count);
        for (int i = 0; i < SpawnedSpikes.Count; i++)
        {
            ArrayPrefs.SetVector3("RoadBlockSpikePosition_" + i, SpawnedSpikes[i].transform.position);
            ArrayPrefs.SetVector3("RoadBlockSpikeRotation_" + i, SpawnedSpikes[i].transform.forward);
        }

        ArrayPrefs.SetVector3("RoadBlockCenter", TestPosition);
    }

    /// <summary>
    /// Registers a car with the current roadblock so it is pooled and saved with the rest of its
    /// pieces.
    /// </summary>
    public static void AddCar(GameObject car)
    {
        RoadBlockSpawner.instance.SpawnedCars.Add(car);
    }

    public static void restoreRoadblock()
    {
        RoadBlockSpawner.instance.RestoreRoadBlock();
    }

    /// <summary>
    /// Rebuilds pieces from the keys written by SaveRoadBlock and appends them to the Spawned
    /// lists. Missing count keys read as 0, so nothing is built when no roadblock was saved.
    /// </summary>
    public void RestoreRoadBlock()
    {
        int numCars = PlayerPrefs.GetInt("RoadBlockCars");
        for (int i = 0; i < numCars; i++)
        {
            // Falls back to the first car prefab when no saved name matches; when several prefabs
            // match, the last one in CarObjects wins.
            GameObject original = CarObjects[0];
            for (int a=0;a<CarObjects.Length;a++)
            {
                if (CarObjects[a].name.Equals(PlayerPrefs.GetString("RoadBlockCarName_" + i)))
                {
                    original = CarObjects[a];
                }
            }
            // Restored cars and small barriers are always new instances rather than pooled ones,
            // and get their saved Euler angles and velocities.
            GameObject car = MonoBehaviour.Instantiate( original );
            car.transform.position = ArrayPrefs.GetVector3("RoadBlockCarPosition_" + i);
            car.transform.eulerAngles = ArrayPrefs.GetVector3("RoadBlockCarRotation_" + i);
            Rigidbody rb = car.GetComponent<Rigidbody>();
            rb.velocity = ArrayPrefs.GetVector3("RoadBlockCarVelocity_" + i);
            rb.angularVelocity = ArrayPrefs.GetVector3("RoadBlockCarAngularVelocity_" + i);
            SpawnedCars.Add(car);

        }

        int numCubes = PlayerPrefs.GetInt("RoadBlockBarrierSmall");
        for (int i = 0; i < numCubes; i++)
        {
            GameObject original = FenceObject;
            GameObject cube = MonoBehaviour.Instantiate(original);
            cube.transform.position = ArrayPrefs.GetVector3("RoadBlockBarrierSmallPosition_" + i);
            cube.transform.eulerAngles = ArrayPrefs.GetVector3("RoadBlockBarrierSmallRotation_" + i);
            Rigidbody rb = cube.GetComponent<Rigidbody>();
            rb.velocity = ArrayPrefs.GetVector3("RoadBlockBarrierSmallVelocity_" + i);
            rb.angularVelocity = ArrayPrefs.GetVector3("RoadBlockBarrierSmallAngularVelocity_" + i);
            SpawnedBarrierSmall.Add(cube);
        }

        int numConcrete = PlayerPrefs.GetInt("RoadBlockConcrete");
        for (int i = 0; i < numConcrete; i++)
        {
            Vector3 position = ArrayPrefs.GetVector3("RoadBlockConcretePosition_" + i);
            Vector3 forward = ArrayPrefs.GetVector3("RoadBlockConcreteRotation_" + i);
            // pool is false, so these pieces are freshly instantiated even if the pools hold
            // spares.
            SpawnedConcrete.Add(SpawnConcreteBarrier(position,forward,false));
        }

        int numLarge = PlayerPrefs.GetInt("RoadBlockBarrierLarge");
        for (int i = 0; i < numLarge; i++)
        {
            Vector3 position = ArrayPrefs.GetVector3("RoadBlockBarrierLargePosition_" + i);
            Vector3 forward = ArrayPrefs.GetVector3("RoadBlockBarrierLargeRotation_" + i);
            SpawnedBarrierLarge.Add(SpawnLargeBarrier(position, forward, false));
        }

        int numSpikes = PlayerPrefs.GetInt("RoadBlockSpikes");
        for (int i = 0; i < numSpikes; i++)
        {
            Vector3 position = ArrayPrefs.GetVector3("RoadBlockSpikePosition_" + i);
            Vector3 forward = ArrayPrefs.GetVector3("RoadBlockSpikeRotation_" + i);
            SpawnedSpikes.Add(SpawnSpikes(position, forward, false));
        }

        // Any restored piece marks a roadblock as present: further Spawn calls are blocked and the
        // distance check resumes, so the pieces are pooled once the camera moves away.
        if ((numCars + numCubes + numConcrete + numLarge + numSpikes) > 0)
        {
            canSpawn = false;
            InvokeRepeating("CheckPositions", 2.0f, 2.0f);
        }

        TestPosition = ArrayPrefs.GetVector3("RoadBlockCenter");
    }

    /// <summary>
    /// Empties the static pools, which can still hold objects from an earlier spawner, then
    /// pre-fills the car pool with inactive copies of each car prefab.
    /// </summary>
    private void Start()
    {
        RoadBlockCars.Clear();
        RoadBlockBarrierSmall.Clear();
        RoadBlockConcrete.Clear();
        RoadBlockBarrierLarge.Clear();
        RoadBlockSpikes.Clear();

        instance = this;

        // 7 / CarObjects.Length is integer division, so Floor changes nothing, and Max guarantees
        // one copy per prefab. With 3 prefabs each gets 7 / 3 = 2 copies, 6 cars in all; with 10
        // prefabs 7 / 10 = 0 is raised to 1.
        float count = Mathf.Max(Mathf.Floor(7 / CarObjects.Length), 1);
        for (int i = 0; i < CarObjects.Length; i++)
        {
            for (int a=0;a<count;a++)
            {
                GameObject t = Object.Instantiate(CarObjects[i], Vector3.zero, Quaternion.identity);
                Pool(t, objectType.Car);
            }
        }
    }

    private void OnDestroy()
    {
        instance = null;
    }

    public static void SpawnRoadblock(RoadBlockType Type)
    {
        RoadBlockSpawner.instance.Spawn(Type);
    }

    /// <summary>
    /// Pattern shared by all five spawn methods: with pool true and a non-empty pool, a random
    /// pooled object is removed, activated and placed; otherwise a new one is instantiated at
    /// position. Either way its forward axis is set to forward.
    /// </summary>
    private GameObject SpawnCar(Vector3 position,Vector3 forward,bool pool=true)
    {
        if (RoadBlockCars.Count > 0 && pool == true)
        {
            GameObject obj = RoadBlockCars[Random.Range(0, RoadBlockCars.Count)];
            RoadBlockCars.Remove(obj);

            obj.SetActive(true);
            obj.transform.position = position;
            obj.transform.forward = forward;
            return obj;
        }

        // Unlike restoring, this fallback picks a random car prefab.
        GameObject g = Object.Instantiate(CarObjects[Random.Range(0, CarObjects.Length)], position, Quaternion.identity);
        g.transform.forward = forward;
        return g;
    }

    private GameObject SpawnSmallBarrier(Vector3 position,Vector3 forward,bool pool=true)
    {
        if (RoadBlockBarrierSmall.Count > 0 && pool == true)
        {
            GameObject obj = RoadBlockBarrierSmall[Random.Range(0, RoadBlockBarrierSmall.Count)];
            RoadBlockBarrierSmall.Remove(obj);

            obj.SetActive(true);
            obj.transform.position = position;
            obj.transform.forward = forward;
            return obj;

        }


        GameObject g = Object.Instantiate(FenceObject,position, Quaternion.identity);
        g.transform.forward = forward;
        return g;
    }

    private GameObject SpawnConcreteBarrier(Vector3 position, Vector3 forward, bool pool = true)
    {
        if (RoadBlockConcrete.Count > 0 && pool == true)
        {
            GameObject obj = RoadBlockConcrete[Random.Range(0, RoadBlockConcrete.Count)];
            RoadBlockConcrete.Remove(obj);

            obj.SetActive(true);
            obj.transform.position = position;
            obj.transform.forward = forward;
            return obj;

        }


        // The concrete prefab comes from GraphicsManager rather than from a field on this
        // component.
        GameObject g = Object.Instantiate(GraphicsManager.instance.ConcreteBarrier, position, Quaternion.identity);
        g.transform.forward = forward;
        return g;
    }

    private GameObject SpawnLargeBarrier(Vector3 position,Vector3 forward,bool pool=true)
    {
        if (RoadBlockBarrierLarge.Count > 0 && pool==true)
        {
            GameObject obj = RoadBlockBarrierLarge[Random.Range(0, RoadBlockBarrierLarge.Count)];
            RoadBlockBarrierLarge.Remove(obj);

            obj.SetActive(true);
            obj.transform.position = position;
            obj.transform.forward = forward;
            return obj;
        }

        // Loaded from Resources on each call that misses the pool.
        GameObject g = MonoBehaviour.Instantiate(Resources.Load<GameObject>("HeavyBarrier"), position, Quaternion.identity);
        g.transform.forward = forward;
        return g;
    }

    private GameObject SpawnSpikes(Vector3 position, Vector3 forward, bool pool = true)
    {
        if (RoadBlockSpikes.Count > 0 && pool == true)
        {
            GameObject obj = RoadBlockSpikes[Random.Range(0, RoadBlockSpikes.Count)];
            RoadBlockSpikes.Remove(obj);

            obj.SetActive(true);
            obj.transform.position = position;
            obj.transform.forward = forward;
            return obj;

        }


        GameObject g = Object.Instantiate(Spikes, position, Quaternion.identity);
        g.transform.forward = forward;
        return g;
    }

    public enum objectType
    {
        Car,
        SmallBarrier,
        LargeBarrier,
        Concrete,
        Spikes,
    }

    /// <summary>
    /// Deactivates and resets the object, detaches it from any parent, and adds it to the pool for
    /// its type. Any type not matched by the earlier branches, Spikes included, goes to the spike
    /// pool. The object is not removed from a Spawned list; PoolRoadblock clears those itself.
    /// </summary>
    public static void Pool(GameObject obj, objectType ObjectType)
    {
        obj.SetActive(false);
        obj.transform.position = Vector3.zero;
        obj.transform.rotation = Quaternion.identity;
        obj.transform.parent = null;


        if (ObjectType == objectType.Car)
        {
            RoadBlockCars.Add(obj);
        }
        else if (ObjectType == objectType.SmallBarrier)
        {
            RoadBlockBarrierSmall.Add(obj);
        }
        else if (ObjectType == objectType.LargeBarrier)
        {
            RoadBlockBarrierLarge.Add(obj);
        }
        else if (ObjectType==objectType.Concrete)
        {
            RoadBlockConcrete.Add(obj);
        }
        else 
        {
            RoadBlockSpikes.Add(obj);
        }
    }

	/// <summary>
	/// Picks a random waypoint whose squared camera distance is between 90000 and 160000, that is
	/// 300 to 400 units away. It measures the road width by casting rays both ways across the road,
	/// trims that span to at most 40 units, then lays pieces at fixed spacings along the line from
	/// forkbottom to forkTop.
	/// </summary>
	protected void Spawn (RoadBlockType Type)
    {
        if (canSpawn == false)
        {
            return;
        }
        List<WaypointTraffic> validWaypoints = new List<WaypointTraffic>();

        Vector3 playerPosition = CameraManager.TransformCurrent.position;

        for (int i = 0; i < WaypointTraffic.AllWaypoints.Count; i++)
        {
            float sd = (playerPosition - WaypointTraffic.AllTransforms(i).position).sqrMagnitude;
            if (sd > 90000 && sd < 160000 && WaypointTraffic.AllWaypoints[i].canSpawn == true)
            {
                validWaypoints.Add(WaypointTraffic.AllWaypoints[i]);
            }
        }

        // No waypoint lies in the distance band, so nothing is spawned and canSpawn stays true for
        // a later try.
        if (validWaypoints.Count <= 0)
        {
            return;
        }

        // Starts the repeating distance check; PoolRoadblock cancels it.
        InvokeRepeating("CheckPositions", 2.0f, 2.0f);

        WaypointTraffic targetWaypoint = validWaypoints[Random.Range(0, validWaypoints.Count)];

        Vector3 waypointPosition = targetWaypoint.transform.position;

        Transform nextWaypoint = targetWaypoint.GetFirstWaypoint();
        if(!nextWaypoint)
        {return;}
        // forward runs along the road towards the waypoint's next waypoint; direction, its cross
        // product with up, is horizontal and points across the road, and pieces are spread along
        // it.
        Vector3 forward = Vector3.Normalize(nextWaypoint.position - targetWaypoint.transform.position);

        Vector3 direction = Vector3.Cross(forward, Vector3.up).normalized;

        float ForktopDist = 50.0f;
        float ForkbottomDist = 50.0f;
        RaycastHit ForkHit;

        // Rays start 2.5 units above the waypoint and reach 50 units; without a hit on layermask,
        // that side counts as 50.
        if (Physics.Raycast(waypointPosition+new Vector3(0,2.5f,0), direction, out ForkHit, 50.0f, layermask.value, QueryTriggerInteraction.Ignore))
        {
            ForktopDist = ForkHit.distance;
        }

        Vector3 forkTop = direction * ForktopDist + waypointPosition;

        if (Physics.Raycast(waypointPosition+new Vector3(0,2.5f,0), -direction, out ForkHit, 50.0f, layermask.value, QueryTriggerInteraction.Ignore))
        {
            ForkbottomDist = ForkHit.distance;
        }

        Vector3 forkbottom = ForkbottomDist * -direction + waypointPosition;

        float forkLength = ForktopDist + ForkbottomDist;

        // Wider spans are cut equally from both ends to 40 units. With no hits both sides are 50,
        // giving length 100 and dif (100 - 40) / 2 = 30, so each side becomes 20. With sides 10
        // and 50, dif is 10 and the sides become 0 and 40.
        if(forkLength > 40)
        {
        
            float dif = forkLength - 40;
            dif /=2.0f;
            ForkbottomDist -= dif;
            ForktopDist-=dif;

            forkbottom = ForkbottomDist * -direction + waypointPosition;
            forkTop = direction * ForktopDist + waypointPosition;

            forkLength = 40;
        }

        // Spans under 8 units are too narrow for any layout, so the call returns with canSpawn
        // still true.
        if(forkLength < 8)
        {
            return;
        }


        int CurrentLayer = layermask.value;

        

        // Concrete layout: a row of cars set 4 units beyond the barrier line, then a full-width
        // line of concrete blocks with fences between some of them.
        if (Type == RoadBlockType.Concrete)
        {
            Vector3 barrierCentre = (forkbottom + forkTop) / 2.0f;
            TestPosition = barrierCentre;
            float barrierDist = 3.0f;
            float minDist = forkLength - 3.0f;

            // +1 when the span centre lies ahead of the camera along forward, else -1; the cars
            // are pushed that way, to the far side of the line from the camera.
            float sideSign = Mathf.Sign(Vector3.Dot(barrierCentre - CameraManager.TransformCurrent.position, forward));

            // Cars go every 10 units from 3 up to 3 short of the far end; a 40-unit span gives 3,
            // 13, 23 and 33. Each is shifted 2.5 units across the road and faces across it, with
            // newSign choosing the side at random.
            while (barrierDist < minDist)
            {
                float newSign = Mathf.Sign(Random.value - 0.5f);

                float lerpTime = barrierDist / forkLength;

                Vector3 pos = Vector3.Lerp(forkbottom, forkTop, lerpTime) + (forward * (sideSign * 4.0f));

                RaycastHit hit;
                // Ground snap used throughout: a 2-unit ray cast down from 1 unit above the point,
                // so a piece drops onto ground only within one unit of the line.
                if(Physics.Raycast(pos + Vector3.up,Vector3.down,out hit,2.0f, CurrentLayer, QueryTriggerInteraction.Ignore))
                {
                    pos = hit.point;
                }

                SpawnedCars.Add(SpawnCar(pos + (direction * 2.5f) * newSign, direction * newSign, true));

                barrierDist += 10.0f;
                

            }

            // Concrete goes every 4.5 units from 2.6, with the last block clamped to 2.6 short of
            // the far end. A 40-unit span gives 2.6, 7.1 and so on up to 34.1, then 38.6 clamped
            // to 37.4; the next step, 41.9, ends the loop, for nine blocks.
            barrierDist = 2.6f;

            bool Sign = false;
            minDist = (forkLength);
            while (barrierDist < minDist)
            {
                barrierDist = Mathf.Min(barrierDist, (forkLength - 2.6f));
                float lerpTime = barrierDist / forkLength;

                Vector3 pos = Vector3.Lerp(forkbottom, forkTop, lerpTime);

                RaycastHit hit;
                if (Physics.Raycast(pos + Vector3.up, Vector3.down, out hit, 2.0f, CurrentLayer, QueryTriggerInteraction.Ignore))
                {
                    pos = hit.point;
                }

                // On every second block a fence goes 1 unit towards the camera side and the block
                // moves 1.1 units the other way, keeping the two apart; nine blocks get four
                // fences.
                if (Sign == true)
                {
                    SpawnedBarrierSmall.Add(SpawnSmallBarrier(pos + forward * sideSign * -1.0f, forward, true));

                    pos += (forward * sideSign * 1.1f);
                }

                SpawnedConcrete.Add(SpawnConcreteBarrier(pos, forward, true));

                Sign = !Sign;

                barrierDist += 4.5f;
                
            }

        }
        else if (Type == RoadBlockType.Standard)
        {
            // Standard layout: cars and fences alternate every 5 units from 3 up to 3 short of the
            // far end, starting with a car. A 40-unit span gives cars at 3, 13, 23 and 33 and
            // fences at 8, 18 and 28.
            bool Sign = false;

            float barrierDist = 3.0f;

            float minDist = (forkLength - 3.0f);

            while (barrierDist < minDist)
            {
                float lerpTime = barrierDist / forkLength;

                Vector3 pos = Vector3.Lerp(forkbottom, forkTop, lerpTime);

                RaycastHit hit;
                if (Physics.Raycast(pos + Vector3.up, Vector3.down, out hit, 2.0f, CurrentLayer, QueryTriggerInteraction.Ignore))
                {
                    pos = hit.point;
                }

                if (Sign == true)
                {
                    

                    SpawnedBarrierSmall.Add(SpawnSmallBarrier(pos, forward, true));
                }
                else
                {
                    // Random side and facing across the road, as in the concrete layout.
                    float sign = Mathf.Sign(Random.value - 0.5f);
                    SpawnedCars.Add(SpawnCar(pos + (direction * 2.5f) * sign, direction * sign, true));
                }

                Sign = !Sign;

                barrierDist += 5.0f;
            }

            // Spans are at least 8 units, so the first pass at 3 < 5 always adds a car; the first
            // SpawnedCars entry sets the check point.
            TestPosition = SpawnedCars[0].transform.position;

        }
        else if (Type == RoadBlockType.HeavyBlock)
        {
            // HeavyBlock layout: large barriers every 4.2 units from 2 up to the far end; a
            // 40-unit span gives ten, at 2 through 39.8.
            Vector3 barrierCentre = (forkbottom + forkTop) / 2.0f;
            TestPosition = barrierCentre;

            float barrierDist = 2.0f;
            
            float sideSign = Mathf.Sign(Vector3.Dot(barrierCentre - CameraManager.TransformCurrent.position, forward));

            while (barrierDist < forkLength)
            {
              
                float lerpTime = barrierDist / forkLength;

                Vector3 pos = Vector3.Lerp(forkbottom, forkTop, lerpTime);

                RaycastHit hit;
                if (Physics.Raycast(pos + Vector3.up, Vector3.down, out hit, 2.0f, CurrentLayer, QueryTriggerInteraction.Ignore))
                {
                    pos = hit.point;
                }

                SpawnedBarrierLarge.Add(SpawnLargeBarrier(pos,forward, true));

                barrierDist += 4.2f;

            }

        }
        else if( Type == RoadBlockType.SpikeStrip)
        {
            // SpikeStrip needs at least 14 units; narrower spans return with canSpawn still true.
            if(forkLength < 14)
            {
                return;
            }

            Vector3 barrierCentre = (forkbottom + forkTop) / 2.0f;
            // One car sits 5 units along the span, facing across the road.
            Vector3 barrierStart = Vector3.Lerp(forkbottom, forkTop, 5.0f / forkLength);

            RaycastHit hit;
            if(Physics.Raycast(barrierStart + Vector3.up, Vector3.down, out hit, 2.0f, CurrentLayer, QueryTriggerInteraction.Ignore))
            {
                barrierStart = hit.point;
            }

            TestPosition = barrierCentre;
            SpawnedCars.Add(SpawnCar(barrierStart, direction, true));


            // Spikes go every 1 unit from 6 up to two thirds of the span, but to at least 10. A
            // 14-unit span gives max(9.33, 10) = 10, with spikes at 6 to 9; a 40-unit span gives
            // 26.67, with spikes at 6 to 26.
            for (float i = 6.0f, max = Mathf.Max(forkLength * (2.0f/3.0f), 10.0f); i< max; i++)
            {
                barrierStart = Vector3.Lerp(forkbottom, forkTop, i/forkLength);
                if (Physics.Raycast(barrierStart + Vector3.up, Vector3.down, out hit, 2.0f, CurrentLayer, QueryTriggerInteraction.Ignore))
                {
                    barrierStart = hit.point;
                }
                SpawnedSpikes.Add(SpawnSpikes(barrierStart, forward, true));
            }
        }


        // Reached only when a layout has completed; every early return above leaves canSpawn true.
        canSpawn = false;
	}

    public static void PoolRoadBlock()
    {
        RoadBlockSpawner.instance.PoolRoadblock();
    }

    /// <summary>
    /// Returns every piece of the current roadblock to its pool, clears the Spawned lists, allows
    /// the next Spawn and stops the distance check.
    /// </summary>
    public void PoolRoadblock()
    {
        for(int i=0;i<SpawnedCars.Count;i++)
        {
            Pool(SpawnedCars[i].gameObject, objectType.Car);
        }

        for (int i = 0; i < SpawnedBarrierSmall.Count; i++)
        {
            Pool(SpawnedBarrierSmall[i].gameObject, objectType.SmallBarrier);
        }

        for (int i = 0; i < SpawnedConcrete.Count; i++)
        {
            Pool(SpawnedConcrete[i].gameObject, objectType.Concrete);
        }
        
        for(int i=0;i<SpawnedBarrierLarge.Count;i++)
        {
            Pool(SpawnedBarrierLarge[i], objectType.LargeBarrier);
        }

        for (int i = 0; i < SpawnedSpikes.Count; i++)
        {
            Pool(SpawnedSpikes[i], objectType.Spikes);
        }

        if (Wall)
        {
            Destroy(Wall);
        }



        SpawnedBarrierSmall.Clear();
        SpawnedCars.Clear();
        SpawnedConcrete.Clear();
        SpawnedBarrierLarge.Clear();
        SpawnedSpikes.Clear();
        canSpawn = true;
        CancelInvoke("CheckPositions");

    }

    /// <summary>
    /// Runs every 2 seconds while a roadblock exists. Once the camera is more than 400 units from
    /// TestPosition (squared distance over 160000), the roadblock is pooled.
    /// </summary>
    private void CheckPositions()
    {
        Vector3 playerPosition = CameraManager.TransformCurrent.position;

        if ((TestPosition-playerPosition).sqrMagnitude>(400*400))
        {
            PoolRoadblock();
        }
    }
}
