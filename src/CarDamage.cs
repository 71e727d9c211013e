using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;

public class CarDamage : MonoBehaviour
{
    private bool isPlayer = false;
    public bool Invincible = false;
    public static CarDamage player = null;
    private CarPhysics CP;
    private float mass;
    private Rigidbody rb;
    private Transform m_transform;
    private Vector3 currentVelocity;
    private Vector3 lastVelocity;

    public Vector3 CurrentVelocity
    {
        get
        {
            return currentVelocity;
        }
    }

    public Vector3 localVelocity
    {
        get
        {
            return m_transform.InverseTransformDirection(currentVelocity);
        }
    }

    public Vector3 LastVelocity
    {
        get
        {
            return lastVelocity;
        }
    }

    public Vector3 lastLocalVelocity
    {
        get
        {
            return m_transform.InverseTransformDirection(lastVelocity);
        }
    }

    public bool TiresBlown
    {
        get;
        private set;
    }

    public Transform Smoke;
    private ParticleSystem smoke;

    private Material playerHealth;
    private Image HealthBar;
    private Transform healthBarTransform;
    private Transform healthBarScale;

    private float m_currentHealth = 2500f;

    private float m_frontHealth = 500f;
    private float m_backHealth = 500f;
    private float m_topHealth = 500f;
    private float m_leftHealth = 500f;
    private float m_rightHealth = 500f;

    private float m_maxFrontHealth = 500f;
    private float m_maxBackHealth = 500f;
    private float m_maxTopHealth = 500f;
    private float m_maxLeftHealth = 500f;
    private float m_maxRightHealth = 500f;
    private float m_maxHealth = 2500f;

    private float DefaultGrip;
    private float DefaultBrake;

    public WreckedChunks wreckedChunks
    {
        get;
        private set;
    }

    public Sparks sparkSystem
    {
        get;
        private set;
    }

    public MeshRenderer materialRenderer;
    GameObject[] sparks = new GameObject[0];

    private bool canMassSet = true;

    /// <summary>
    /// Call in the Learn Level to temporarily repair cars before resetting.
    /// </summary>
    public static void TemporaryRepair ()
    {
        CarDamage[] cars = FindObjectsOfType<CarDamage>();
        for (int i = 0; i < cars.Length; i++)
            cars[i].TempRepair();
    }

    /// <summary>
    /// Call in the Learn Level to revert the temporary repair after resetting.
    /// </summary>
    public static void RevertTemporaryRepair ()
    {
        CarDamage[] cars = FindObjectsOfType<CarDamage>();
        for (int i = 0; i < cars.Length; i++)
            cars[i].RevertTempRepair();
    }

    protected void TempRepair ()
    {
        for (int i = 0; i < CD.Count; i++)
            CD[i].TempFix();

        if (TD)
            TD.TempFix();

        if (smoke)
            smoke.gameObject.SetActive(false);

        MaterialChange[] Lights = GetComponentsInChildren<MaterialChange>(true);
        for (int i = 0; i < Lights.Length; i++)
            Lights[i].TempRepair();

        for (int i = 0; i < sparks.Length; i++)
            if (sparks[i])
                sparks[i].SetActive(false);

        DisableOnDamage[] dods = GetComponentsInChildren<DisableOnDamage>(true);
        for (int i = 0; i < dods.Length; i++)
            dods[i].Repair();

        DamageParts[] dps = GetComponentsInChildren<DamageParts>(true);
        for (int i = 0; i < dps.Length; i++)
            dps[i].TempRepair();

        HoodAnimation[] hoods = GetComponentsInChildren<HoodAnimation>(true);
        foreach (HoodAnimation hood in hoods)
            hood.TempRepair();
    }

    protected void RevertTempRepair ()
    {
        for (int i = 0; i < CD.Count; i++)
            CD[i].RevertTempFix();

        if (TD)
            TD.RevertFix();

        if (smoke)
            smoke.gameObject.SetActive(true);

        MaterialChange[] Lights = GetComponentsInChildren<MaterialChange>(true);
        for (int i = 0; i < Lights.Length; i++)
            Lights[i].RevertTempRepair();

        for (int i = 0; i < sparks.Length; i++)
            if (sparks[i])
                sparks[i].SetActive(true);

        DisableOnDamage[] dods = GetComponentsInChildren<DisableOnDamage>(true);
        for (int i = 0; i < dods.Length; i++)
            dods[i].FixedUpdate();

        DamageParts[] dps = GetComponentsInChildren<DamageParts>(true);
        for (int i = 0; i < dps.Length; i++)
            dps[i].RevertTempRepair();
        
        HoodAnimation[] hoods = GetComponentsInChildren<HoodAnimation>(true);
        foreach (HoodAnimation hood in hoods)
            hood.RevertTempRepair();
    }

    public void Repair()
    {
        for (int i = 0; i < CD.Count; i++)
            CD[i].Fix();

        if (TD)
            TD.Fix();

        m_currentHealth = m_maxHealth;
        m_frontHealth = m_maxFrontHealth;
        m_backHealth = m_maxBackHealth;
        m_leftHealth = m_maxLeftHealth;
        m_rightHealth = m_maxRightHealth;
        m_topHealth = m_maxTopHealth;

        if (smoke)
            Destroy(smoke.gameObject);

        HoodAnimation[] hoods = GetComponentsInChildren<HoodAnimation>(true);
        foreach (HoodAnimation hood in hoods)
            hood.gameObject.SetActive(true);

        if (CP.MaxGrip <= 0.6f)
            CP.MaxGrip = DefaultGrip;

        if (CP.maxBrakeForce <= 3)
            CP.maxBrakeForce = DefaultBrake;

        for (int i = 0; i < sparks.Length; i++)
            Destroy(sparks[i]);

        CP.DisableSkidmarks = false;

        CP.RecalculateValues();

        TiresBlown = false;
        isWrecked = false;
    }

    public void destroy ()
    {
        m_currentHealth = 25f;
        m_frontHealth = 0;
        m_backHealth = 0;
        m_rightHealth = 0;
        m_leftHealth = 0;
        m_topHealth = 0;
    }

    void OnDestroy()
    {

        if (sparkSystem)
            Destroy(sparkSystem.gameObject);

        if (wreckedChunks)
            Destroy(wreckedChunks.gameObject);
        
        if (!isPlayer)
            return;

        playerSave();
        player = null;
    }

    protected void playerSave ()
    {
        PlayerPrefs.SetFloat("Health", m_currentHealth);

        PlayerPrefs.SetFloat("Front Health", m_frontHealth);

        PlayerPrefs.SetFloat("Back Health", m_backHealth);

        PlayerPrefs.SetFloat("Left Health", m_leftHealth);

        PlayerPrefs.SetFloat("Right Health", m_rightHealth);

        PlayerPrefs.SetFloat("Top Health", m_topHealth);

        ArrayPrefs.SetBool("Blown Tires", TiresBlown);
    }

    public static void SavePlayer ()
    {
        player.playerSave();
    }

    void Awake ()
    {
        if (GetComponent<PlayerController>() != null)
        {
            isPlayer = true;
            player = this;
            playerHealth = GraphicsManager.instance.HealthMeter;

            m_currentHealth = PlayerPrefs.GetFloat("Health", m_currentHealth);

            m_frontHealth = PlayerPrefs.GetFloat("Front Health", m_frontHealth);

            m_backHealth = PlayerPrefs.GetFloat("Back Health", m_backHealth);

            m_leftHealth = PlayerPrefs.GetFloat("Left Health", m_leftHealth);

            m_rightHealth = PlayerPrefs.GetFloat("Right Health", m_rightHealth);

            m_topHealth = PlayerPrefs.GetFloat("Top Health", m_topHealth);

            if (ArrayPrefs.GetBool("Blown Tires", false))
                BlowTiresSet();
        }

        wreckedChunks = Instantiate(GraphicsManager.instance.WreckedChunks).GetComponent<WreckedChunks>();

        sparkSystem = Instantiate(GraphicsManager.instance.Sparks).GetComponent<Sparks>();

        CP = GetComponent<CarPhysics>();
        m_transform = transform;
        rb = GetComponent<Rigidbody>();
        mass = rb.mass;

        if (isPlayer)
            SetDeformation();

        convexHulls = GetComponentsInChildren<MeshCollider>(true);
    }

    MeshCollider[] convexHulls;
    List<CarDeformation> CD = new List<CarDeformation>();
    TransformDeformer TD;
        
    public void SetDeformation ()
    {
        // --- Deform --- //
        for (int i = 0; i < CD.Count; i++)
        {
            if (CD[i])
                Destroy(CD[i]);
        }

        CD.Clear();

        MeshRenderer[] Mrs = GetComponentsInChildren<MeshRenderer>(false);

        for (int i = 0; i < Mrs.Length;i++)
        {
            Material material = Mrs[i].sharedMaterial;

            if (material == materialRenderer.sharedMaterial)
            {
                CD.Add(Mrs[i].gameObject.AddComponent<CarDeformation>());
            }
            else if (material.name.Equals("windshield"))
            {
                CD.Add(Mrs[i].gameObject.AddComponent<CarDeformation>());
            }
            else if (material.name.Equals("Windshield-Cracked"))
            {
                CD.Add(Mrs[i].gameObject.AddComponent<CarDeformation>());
            }
            else if (material.name.Equals("carbon fiber"))
            {
                CD.Add(Mrs[i].gameObject.AddComponent<CarDeformation>());
            }
            else if (material.name.Equals("backing"))
            {
                CD.Add(Mrs[i].gameObject.AddComponent<CarDeformation>());
            }
            else if (material.name.Equals("Black"))
            {
                CD.Add(Mrs[i].gameObject.AddComponent<CarDeformation>());
            }
        }

        Mrs = GetComponentsInChildren<MeshRenderer>(true);

        for (int i = 0; i < Mrs.Length; i++)
        {
            Material material = Mrs[i].sharedMaterial;

            if (material.name.Equals("Braking"))
            {
                CD.Add(Mrs[i].gameObject.AddComponent<CarDeformation>());
            }
            else if (material.name.Equals("Reversing"))
            {
                CD.Add(Mrs[i].gameObject.AddComponent<CarDeformation>());
            }
        }

        for (int i = 0; i < CD.Count; i++)
            CD[i].Initialize();

        // --- Lights Deform --- //
        List<Transform> allLights = new List<Transform>();
        CarLights lights = GetComponentInChildren<CarLights>();
        CarLightsPopup popupLights = GetComponentInChildren<CarLightsPopup>();

        if (lights)
        {
            allLights.AddRange(lights.FrontLights);
            allLights.AddRange(lights.ReverseLights);
            allLights.AddRange(lights.RearLights);
            allLights.Add(lights.HeadLight);
        }
        else
        {
            allLights.AddRange(popupLights.FrontLights);
            allLights.AddRange(popupLights.ReverseLights);
            allLights.AddRange(popupLights.RearLights);
            allLights.Add(popupLights.HeadLight);
        }

        TD = gameObject.AddComponent<TransformDeformer>();
        TD.Initialize(allLights.ToArray());

        allLights = null;
    }

    public float currentHealth
    {
        get
        {
            return m_currentHealth;
        }
        set
        {
            m_currentHealth = value;
        }
    }

    public float frontHealth
    {
        get
        {
            return m_frontHealth;
        }
        set
        {
            m_frontHealth = value;
        }
    }

    public float backHealth
    {
        get
        {
            return m_backHealth;
        }
        set
        {
            m_backHealth = value;
        }
    }

    public float leftHealth
    {
        get
        {
            return m_leftHealth;
        }
        set 
        {
            m_leftHealth = value;
        }
    }

    public float rightHealth
    {
        get
        {
            return m_rightHealth;
        }
        set
        {
            m_rightHealth = value;
        }
    }

    public float topHealth
    {
        get
        {
            return m_topHealth;
        }
        set
        {
            m_topHealth = value;
        }
    }

    public float maxFrontHealth
    {
        get
        {
            return m_maxFrontHealth;
        }
    }

    public float maxBackHealth
    {
        get
        {
            return m_maxBackHealth;
        }
    }

    public float maxTopHealth
    {
        get
        {
            return m_maxTopHealth;
        }
    }
    public float maxLeftHealth
    {
        get
        {
            return m_maxLeftHealth;
        }
    }

    public float maxRightHealth
    {
        get
        {
            return m_maxRightHealth;
        }
    }
    public float maxHealth
    {
        get
        {
            return m_maxHealth;
        }
    }
    public void RestoreHealth()
    {
        m_currentHealth = m_maxHealth;
        m_frontHealth = m_maxFrontHealth;
        m_backHealth = m_maxBackHealth;
        m_topHealth = m_maxTopHealth;
        m_leftHealth = m_maxLeftHealth;
        m_rightHealth = m_maxRightHealth;
    }

    public bool isWrecked
    {
        get;
        private set;
    }

    #region func_BLOW_TIRES

    public void BlowTires ()
    {
        if (Invincible)
            return;

        if (TiresBlown)
            return;

        // -- Apply Weird Spinning Physics -- //
        Vector3 v = rb.angularVelocity;

        float rand = CP.GetSpeedFloat(CarPhysics.Unit.MilesPerHour) / 200;
        rand = Mathf.Clamp01(rand) * 3;

        if (v.y == 0)
        {
            if (Random.value > 0.5f)
                v.y += rand;
            else
                v.y -= rand;
        }
        else
            v.y += Mathf.Sign(v.y) * rand;

        rb.angularVelocity = v;

        // -- Lower Grip and Brake -- //
        DefaultGrip = CP.MaxGrip;
        DefaultBrake = CP.maxBrakeForce;
        CP.maxBrakeForce = 2f;
        CP.MaxGrip = 0.4f;
        CP.DisableSkidmarks = true;
        CP.RecalculateGrip();

        // -- Play Sound -- //
        AudioManager.PlayClipAtPoint(AudioManager.instance.TirePop, m_transform.position, 1, 50);

        TiresBlown = true;

        // -- Add Sparks -- //
        sparks = new GameObject[CP.skidmarks.Length];

        for (int i = 0; i < sparks.Length; i++)
            sparks[i] = Instantiate(GraphicsManager.instance.BlownSparks, CP.skidmarks[i], false);
    }

    public void BlowTiresSet ()
    {
        if (TiresBlown)
            return;

        if (CP == null)
            CP = GetComponent<CarPhysics>();

        DefaultGrip = CP.MaxGrip;
        DefaultBrake = CP.maxBrakeForce;
        CP.maxBrakeForce = 2f;
        CP.MaxGrip = 0.4f;
        CP.DisableSkidmarks = true;
        CP.RecalculateGrip();

        TiresBlown = true;

        sparks = new GameObject[CP.skidmarks.Length];

        for (int i = 0; i < sparks.Length; i++)
            sparks[i] = Instantiate(GraphicsManager.instance.BlownSparks, CP.skidmarks[i], false);
    }
    #endregion

    public IEnumerator InvincibleSet (float time)
    {
        Invincible = true;
        yield return new WaitForSeconds(time);
        Invincible = false;
    }

    void FixedUpdate()
    {
        lastVelocity = currentVelocity;
        currentVelocity = rb.velocity;

        float fillPercent = m_currentHealth / m_maxHealth;

        if (HealthBar)
        {
            healthBarTransform.position = m_transform.TransformPoint(rb.centerOfMass) + Vector3.up * 2;

            if (fillPercent > 0.5f)
            {
                float green = fillPercent - 0.5f;
                green *= 2f;
                HealthBar.color = Color.Lerp(new Color(1f, 1f, 0f, 0.5f), new Color(0f, 1f, 0f, 0.5f), green);
            }
            else
            {
                float red = fillPercent * 2f;
                HealthBar.color = Color.Lerp(new Color(1f, 0f, 0f, 0.5f), new Color(1f, 1f, 0f, 0.5f), red);
            }

            healthBarScale.localScale = new Vector3(fillPercent, 1, 1);
            healthBarScale.localPosition = new Vector3(fillPercent - 1, 0, 0);
        }

        if (currentHealth < 250)
        {
            if (smoke == null)
            {
                Transform aTransform = Instantiate(GraphicsManager.instance.EngineSmoke, Smoke.position, Smoke.rotation).transform;
                aTransform.parent = Smoke;

                smoke = aTransform.GetComponent<ParticleSystem>();
            }

            smoke.startColor = Color.Lerp(new Color(0, 0, 0, 1), new Color(1, 1, 1, 0), (currentHealth - 50) / 450);
        }

        if (!isPlayer)
            return;

        playerHealth.SetFloat("_Cutoff", Mathf.Lerp(0.875f, 0.125f, fillPercent));
    }

    bool canPlaySmall = true;

    IEnumerator SmallCrashSet ()
    {
        canPlaySmall = false;

        yield return new WaitForSeconds(0.4f);

        canPlaySmall = true;
    }

    bool canPlayMedium = true;

    IEnumerator MediumCrashSet ()
    {
        canPlayMedium = false;

        yield return new WaitForSeconds(0.8f);

        canPlayMedium = true;
    }

    bool canPlayLarge = true;

    IEnumerator LargeCrashSet ()
    {
        canPlayLarge = false;

        yield return new WaitForSeconds(2f);

        canPlayLarge = true;
    }

    void OnCollisionEnter(Collision collision)
    {
        if (!enabled)
            return;

        float front = 0f;
        float back = 0f;
        float right = 0f;
        float left = 0f;
        float top = 0f;

        // -- Loop Through and Check all contact points -- //
        for (int i = 0; i < collision.contacts.Length; i++)
        {
            #region DAMAGE_VALUES

            Vector3 normal = collision.contacts[i].normal;
            Vector3 localNormal = m_transform.InverseTransformVector(normal);

            float massCheck = 0f;

            if (collision.contacts[i].otherCollider.attachedRigidbody != null)
            {
                if (!collision.contacts[i].otherCollider.attachedRigidbody.isKinematic)
                {
                    if (collision.contacts[i].otherCollider.attachedRigidbody.mass > 5f)
                        massCheck = 1f - mass / (mass + collision.contacts[i].otherCollider.attachedRigidbody.mass);

                    else
                        massCheck = 0f;
                }
                else
                    massCheck = 1f;
            }
            else
                massCheck = 1f;

            float damage = Mathf.Abs(Vector3.Dot(normal, collision.relativeVelocity) * massCheck) * 3;

            #endregion

            if (localNormal.y > 0.8f)
                continue;

            #region SPARKS/SMOKE

            if (collision.relativeVelocity.sqrMagnitude > 100f)
                sparkSystem.emit(collision.contacts[i].point, m_transform);

            if (damage > 80f)
                wreckedChunks.emit(collision.contacts[i].point, m_transform, materialRenderer.sharedMaterial);

            if (damage < 2)
                continue;

            #endregion

            #region HEALTH_VALUES

            front = Mathf.Max(front, damage * localNormal.z * Mathf.Min(0, localNormal.z));
            back = Mathf.Max(back, damage * localNormal.z * Mathf.Max(0, localNormal.z));
            left = Mathf.Max(left, damage * localNormal.x * Mathf.Min(0, localNormal.x));
            right = Mathf.Max(right, damage * localNormal.x * Mathf.Max(0, localNormal.x));
            top = Mathf.Max(top, damage * localNormal.y * Mathf.Min(0, localNormal.y));

            if (Invincible)
                continue;


            #endregion

            if (isPlayer)
            {
                /* ---------------- Determine Contact Point to Send to CarDeformation --------------- */
                Vector3 ContactPoint = collision.contacts[i].point;
                float distance = 19f;

                RaycastHit hit;
                Ray ray = new Ray(collision.contacts[i].point - (collision.contacts[i].normal * 9f), collision.contacts[i].normal);

                for (int l = 0; l < convexHulls.Length; l++)
                {
                    if (!convexHulls[l].enabled)
                        continue;

                    if (!convexHulls[l].gameObject.activeInHierarchy)
                        continue;

                    if (convexHulls[l].Raycast(ray, out hit, 11f))
                    {
                        if (hit.distance < distance)
                        {
                            ContactPoint = hit.point;
                            distance = hit.distance;
                        }
                    }
                }

                for (int j = 0; j < CD.Count; j++)
                {
                    if (CD[j] == null)
                    {
                        CD.RemoveAt(j);
                        j--;
                        continue;
                    }

                    CD[j].Impact(ContactPoint, collision.relativeVelocity.normalized, damage);
                }

                TD.Impact(ContactPoint, collision.relativeVelocity.normalized, damage);
            }
        }

        #region CRASH_SOUND

        float totalDamage = front + back + right + left + top;

        if (totalDamage > 10f)
        {
            if (totalDamage < 40f)
            {
                if (canPlaySmall)
                {
                    StartCoroutine(SmallCrashSet());
                    AudioManager.PlayClipAtPoint(AudioManager.instance.SmallCrashSounds[Random.Range(0, AudioManager.instance.SmallCrashSounds.Length)], m_transform.position, 1, 100);
                }
            }
            else if (totalDamage < 80f)
            {
                if (canPlayMedium)
                {
                    StartCoroutine(MediumCrashSet());
                    AudioManager.PlayClipAtPoint(AudioManager.instance.MediumCrashSounds[Random.Range(0, AudioManager.instance.MediumCrashSounds.Length)], m_transform.position, 1, 150);
                }
            }
            else
            {
                if(canPlayLarge)
                {
                    StartCoroutine(LargeCrashSet());
                    AudioManager.PlayClipAtPoint(AudioManager.instance.LargeCrashSounds[Random.Range(0, AudioManager.instance.LargeCrashSounds.Length)], m_transform.position, 1, 200);
                }
            }
        }

        #endregion

        if (Invincible)
            return;

        #region DEDUCT_HEALTH
        m_frontHealth -= front;
        m_backHealth -= back;
        m_rightHealth -= right;
        m_leftHealth -= left;
        m_topHealth -= top;

        if (m_frontHealth < 0)
            m_frontHealth = 0;

        if (m_backHealth < 0)
            m_backHealth = 0;

        if (m_rightHealth < 0)
            m_rightHealth = 0;

        if (m_leftHealth < 0)
            m_leftHealth = 0;

        if (m_topHealth < 0)
            m_topHealth = 0;
        #endregion

        m_currentHealth -= totalDamage;

        if (m_currentHealth < 25)
        {
            m_currentHealth = 25;

            #if UNITY_EDITOR
            Debug.Log("Total Damage" + totalDamage);
            #endif
            if(totalDamage > 80f && !isWrecked)
                WreckCar();
        }
    }

    public void WreckCar ()
    {
        isWrecked = true;

        CarPhysics car = GetComponent<CarPhysics>();
        car.Enabled = false;

        ChaseManager chase = GetComponent<ChaseManager>();

        // -- Police Busts -- //
        if (chase != null)
            if (chase.enabled)
                chase.Busted = true;


        // -- Mafia Busting -- //
        ChaseAI ai = GetComponent<ChaseAI>();
        if(ai)
        {
            ChaseChallenge.Complete46();
        }

        if (isPlayer)
        {
            WreckCam.Activate();

            if (chase != null)
            {
                if (chase.enabled)
                {
                    chase.Busted = true;
                    Instantiate(Resources.Load<GameObject>("Busted Canvas"));
                }
                else
                {
                    Instantiate(Resources.Load<GameObject>("Wrecked Canvas"));
                }
            }
            else
            {
                Instantiate(Resources.Load<GameObject>("Wrecked Canvas"));
            }
        }
    }
}
