/*
 * Detaches a body panel once its side of the car is damaged enough and the car moves fast enough
 * toward that side, then flies it away on a scripted arc. Until it launches, Update samples
 * health, max health and local speed for the side named by DamageNormal. After launch, Update
 * moves the part along its last heading on a parabola while spinning it. Setting isDamaged to true
 * hides the part at once, and Repair puts it back at its start pose. TempRepair shows the
 * undamaged part and pauses Update until RevertTempRepair restores the saved state.
 */
using UnityEngine;

public class HoodAnimation : MonoBehaviour
{
    public DamageParts.m_DamageNormal DamageNormal;
    public float damageThreshold;

    CarDamage Damage;
    Rigidbody rb;
    float health;
    float maxHealth;

    bool m_isDamaged;
    bool flight;

    public bool isDamaged
    {
        get
        {
            // Counts as damaged once flying or once the object is hidden, regardless of
            // m_isDamaged.
            return flight || !gameObject.activeSelf;
        }
        set
        {
            m_isDamaged = value;

            if (value)
            {
                flight = true;
                gameObject.SetActive(false);
                // The listed behaviours are switched off with the hidden part and back on in
                // Repair.
                for (int i = 0; i < Disable.Length; i++)
                {
                    Disable[i].enabled = false;
                }
            }
            else
                Repair();
        }
    }

    float speed = 0;

    Vector3 dir;
    Vector3 lastPos;

    float m_time = 0;
    float y;

    public Behaviour[] Disable;

    Vector3 defaultPosition;
    Quaternion defaultRotation;

    Vector3 currentPos;
    Vector3 currentRotation;
    bool wasActive;

    bool needsRevert = false;

    /// <summary>
    /// Saves the current pose and active state, then shows the part at its default pose;
    /// needsRevert stops Update from moving it meanwhile.
    /// </summary>
    public void TempRepair()
    {
        currentPos = transform.localPosition;
        currentRotation = transform.localEulerAngles;
        transform.localPosition = defaultPosition;
        transform.localRotation = defaultRotation;
        wasActive = gameObject.activeSelf;
        gameObject.SetActive(true);
        needsRevert = true;
    }
    public void RevertTempRepair()
    {
        if (!needsRevert)
            return;
        transform.localPosition = currentPos;
        transform.localEulerAngles = currentRotation;
        currentPos = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
        gameObject.SetActive(wasActive);
        needsRevert = false;
    }

    public void Repair()
    {
        flight = false;
        m_isDamaged = false;
        transform.localPosition = defaultPosition;
        transform.localRotation = defaultRotation;
        m_time = 0;
        y = 0;
        health = float.PositiveInfinity;
        gameObject.SetActive(true);
        for (int i = 0; i < Disable.Length; i++)
        {
            Disable[i].enabled = true;
        }
    }

    Transform root;

    // Use this for initialization
    void Start()
    {
        Transform m_transform = transform;
        rb = m_transform.GetComponent<Rigidbody>();
        // Walks up from this transform to the first ancestor with a Rigidbody, logging an error
        // and stopping at the hierarchy root if none is found.
        while (rb == null)
        {
            m_transform = m_transform.parent;
            rb = m_transform.GetComponent<Rigidbody>();
            if (rb != null)
                break;
            if (!m_transform.parent)
            {
                Debug.LogError("No Rigidbody Found!");
                break;
            }
        }
        root = rb.transform;
        m_transform = transform;
        // The default pose is in local space, so Repair restores it relative to the parent.
        defaultPosition = m_transform.localPosition;
        defaultRotation = m_transform.localRotation;
        Damage = transform.GetComponent<CarDamage>();
        while (Damage == null)
        {
            m_transform = m_transform.parent;
            Damage = m_transform.GetComponent<CarDamage>();
            if (Damage != null)
                break;
            if (!m_transform.parent)
            {
                Debug.LogError("No Damage Script Found!");
                break;
            }
        }
    }
    // Update is called once per frame
    void Update()
    {
        if (needsRevert)
            return;
        if (flight)
        {
            if (Disable.Length > 0)
            {
                for (int i = 0; i < Disable.Length; i++)
                {
                    Disable[i].enabled = false;
                }
            }
            m_time += Time.deltaTime;
            if (DamageNormal != DamageParts.m_DamageNormal.top)
            {
                // The heading is flattened to the horizontal plane; vertical motion comes only
                // from the arc below.
                dir.y = 0;
                dir = dir.normalized;
                Vector3 newPos = lastPos + (speed * dir * Time.deltaTime);
                // Height is a parabola over time since launch added to the height sampled before
                // launch: +0 at t=0, peak +5 at t=1 s, back to +0 at t=2 s. With a start height of
                // 0, it passes -100 near t=5.6 s, and the part is then hidden.
                newPos.y = (((-5) * (m_time - 1) * (m_time - 1)) + 5) + y;
                if (newPos.y < -100)
                {
                    gameObject.SetActive(false);
                }
                transform.position = newPos;
                if (DamageNormal == DamageParts.m_DamageNormal.front)
                {
                    // Tumbles at 720 degrees per second, two turns a second, with the axis and
                    // sign chosen by the side it came off.
                    transform.Rotate(-720 * Time.deltaTime, 0, 0);
                }
                else if (DamageNormal == DamageParts.m_DamageNormal.back)
                {
                    transform.Rotate(720 * Time.deltaTime, 0, 0);
                }
                else if (DamageNormal == DamageParts.m_DamageNormal.right)
                {
                    transform.Rotate(0, 0, -720 * Time.deltaTime);
                }
                else
                {
                    transform.Rotate(0, 0, 720 * Time.deltaTime);
                }
                // Each frame continues from where the last one ended, so horizontal speed stays
                // constant in flight.
                lastPos = transform.position;
            }
        }
        else
        {
            lastPos = transform.position;
            y = lastPos.y;

            if (DamageNormal == DamageParts.m_DamageNormal.front)
            {
                health = Damage.frontHealth;
                maxHealth = Damage.maxFrontHealth;

                // Speed is the Rigidbody velocity in the root's local axes, taken along the side's
                // outward direction, e.g. +z for front and -z for back.
                speed = root.InverseTransformDirection(rb.velocity).z;

                dir = transform.forward;
            }
            else if (DamageNormal == DamageParts.m_DamageNormal.back)
            {
                health = Damage.backHealth;
                maxHealth = Damage.maxBackHealth;

                speed = -root.InverseTransformDirection(rb.velocity).z;

                dir = -transform.forward;
            }
            else if (DamageNormal == DamageParts.m_DamageNormal.right)
            {
                health = Damage.rightHealth;
                maxHealth = Damage.maxRightHealth;

                speed = root.InverseTransformDirection(rb.velocity).x;

                dir = transform.right;
            }
            else if (DamageNormal == DamageParts.m_DamageNormal.left)
            {
                health = Damage.leftHealth;
                maxHealth = Damage.maxLeftHealth;

                speed = -root.InverseTransformDirection(rb.velocity).x;

                dir = -transform.right;
            }
            else
            {
                health = Damage.topHealth;
                maxHealth = Damage.maxTopHealth;

                speed = root.InverseTransformDirection(rb.velocity).y;

                dir = transform.up;
            }
        }
        // m_isDamaged latches once health drops more than damageThreshold below max, e.g. max 100
        // and threshold 40 trips below 60. It is cleared only by Repair or the isDamaged setter.
        if (health < maxHealth - damageThreshold)
            m_isDamaged = true;
        // Launch also needs outward speed above 20; speed keeps its last sampled value during
        // flight.
        if (m_isDamaged && speed > 20)
        {
            flight = true;
        }
    }
}
