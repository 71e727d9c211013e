/*
 * Marks a vehicle as totaled when a collision is hard enough or when it tips past upside down, and
 * plays a crash sound graded by impact strength. Totaling deactivates the DisableOnTotal objects,
 * activates the EnableOnTotal ones and, for the player, shows the UI text found in Awake. Arrested
 * does the same and also changes that text to Busted. With ResetStateOnDisable set, enabling or
 * disabling the component puts both object lists back to their untotaled state.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleTotal : MonoBehaviour {

    public float maxRelativeForce = 40.0f;
    public bool ResetStateOnDisable=true;
    public bool TotalOnFlip = true;

    public bool isPlayer;

    public GameObject[] DisableOnTotal;
    public GameObject[] EnableOnTotal;
    public string BehaviourToDisable;
    private bool debugType;

    public AudioClip smallCrash;
    public AudioClip mediumCrash;
    public AudioClip largeCrash;
    public AudioClip totaledCrash;

    public AudioSource sound;
    private Rigidbody me;

    private Rigidbody other;
    private float myMass;
    private float hitMass;
    private float hitForce;

    private bool m_isTotaled;
    public bool isTotaled{
    get{
        return m_isTotaled;
    }
    }

    private Text totalText;

    /// <summary>
    /// Needs a Rigidbody on this object and an object tagged UI/Totaled that has a Text. When no
    /// AudioSource is assigned, a fully 3D one without Doppler is made on a new child at the body's
    /// position.
    /// </summary>
    void Awake() {
        me = GetComponent<Rigidbody>();
        myMass = me.mass;
        if (sound == null) {
            GameObject soundOBJ = new GameObject();
            soundOBJ.transform.position = me.position;
            soundOBJ.transform.parent = me.transform;
            sound = soundOBJ.AddComponent<AudioSource>();
            sound.playOnAwake = false;
            sound.minDistance = 0;
            sound.maxDistance = 50;
            sound.spatialBlend = 1;
            sound.volume = 1;
            sound.dopplerLevel = 0;
            sound.loop = false;
        }

        totalText = GameObject.FindWithTag("UI/Totaled").GetComponent<Text>();
    }
    
    /// <summary>
    /// OnDisable and OnEnable both restore the untotaled state of the two object lists.
    /// </summary>
    void OnDisable()
    {
        if (ResetStateOnDisable == true)
        {
            if (DisableOnTotal.Length > 0)
            {
                for (int i = 0; i < DisableOnTotal.Length; i++)
                {
                    DisableOnTotal[i].SetActive(true);
                }
            }
            if (EnableOnTotal.Length > 0)
            {
                for (int i = 0; i < EnableOnTotal.Length; i++)
                {
                    EnableOnTotal[i].SetActive(false);
                }
            }
        }
    }

    void OnEnable()
    {
        if (ResetStateOnDisable == true)
        {
            if (DisableOnTotal.Length > 0)
            {
                for (int i = 0; i < DisableOnTotal.Length; i++)
                {
                    DisableOnTotal[i].SetActive(true);
                }
            }
            if (EnableOnTotal.Length > 0)
            {
                for (int i = 0; i < EnableOnTotal.Length; i++)
                {
                    EnableOnTotal[i].SetActive(false);
                }
            }
        }
    }

    public void Arrested()
    {
        Total();
        debugType = true;
        if (isPlayer == true)
        {
            totalText.text = "Busted";
        }
    }

    public void Total() {
        if (DisableOnTotal.Length > 0)
        {
            for (int i = 0; i < DisableOnTotal.Length; i++)
            {
                DisableOnTotal[i].SetActive(false);
            }
        }
        if (EnableOnTotal.Length > 0)
        {
            for (int i = 0; i < EnableOnTotal.Length; i++)
            {
                EnableOnTotal[i].SetActive(true);
            }
        }

        if (isPlayer == true)
        {
            totalText.enabled = true;
        }

        m_isTotaled = true;
    }

    /// <summary>
    /// Each contact is scored on its own: the closing speed along the contact normal, divided by
    /// this body's mass and multiplied by the other body's mass, capped at twice this mass.
    /// Colliders without a Rigidbody count as the cap. With mass 1000 against a static wall at 25
    /// along the normal, 25 / 1000 * 2000 = 50, which reaches the default 40 and totals.
    /// </summary>
    void OnCollisionEnter(Collision collision) {
        for (int i = 0; i < collision.contacts.Length; i++) {
            other = collision.contacts[i].otherCollider.attachedRigidbody;
            if (other == null) {
                hitMass = myMass * 2;
            }
            else {
                hitMass = other.mass;
                if (hitMass > myMass * 2) {
                    hitMass = myMass * 2;
                }
            }
            hitForce = (Vector3.Dot(collision.contacts[i].normal, collision.relativeVelocity) / myMass) * hitMass;
            if (hitForce >= maxRelativeForce) {
                Total();
            }
            // Sound bands with the default 40: small above 4 and below 10, medium from 10 to below
            // 30, large from 30 to below 40, and totaled at 40 or more; 4 or less plays nothing.
            if (hitForce < maxRelativeForce / 4 && hitForce > maxRelativeForce / 10) {
                if (smallCrash != null) {
                    sound.clip = smallCrash;
                    sound.Play();
                }
            }
            else if (hitForce >= maxRelativeForce / 4 && hitForce < (maxRelativeForce / 4) * 3) {
                if (mediumCrash != null) {
                    sound.clip = mediumCrash;
                    sound.Play();
                }
            }
            else if (hitForce >= maxRelativeForce / 4 && hitForce < maxRelativeForce) {
                if (largeCrash != null) {
                    sound.clip = largeCrash;
                    sound.Play();
                }
            }
            else if (hitForce >= maxRelativeForce) {
                if (totaledCrash != null) {
                    sound.clip = totaledCrash;
                    sound.Play();
                }
            }
        }
    }

    private void FixedUpdate()
    {
        if(m_isTotaled == false && TotalOnFlip == true)
        {
            
            // Above 0.1 means the up axis points below horizontal, a tilt of more than about 96
            // degrees from upright; checked only until the vehicle is totaled.
            float dotUp = Vector3.Dot(transform.up, Vector3.down);
            if(dotUp> 0.1f)
            {
                Total();
            }
        }
    }

}
