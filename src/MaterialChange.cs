/*
 * Swaps one material slot on a set of renderers to a broken material once the chosen side of the
 * car loses enough health, and plays a glass crash sound. Objects and ObjectIndexes are parallel
 * arrays: entry i names a renderer and the slot on it to replace. If no CarDamage is assigned, one
 * is found up the parent chain. Shatter fires once until Repair restores the default material and
 * rearms it. TempRepair shows the default material temporarily, and RevertTempRepair puts the
 * broken one back.
 */
using UnityEngine;

public class MaterialChange : MonoBehaviour
{
    public MeshRenderer[] Objects;
    public int[] ObjectIndexes;
    public Material NewMaterial;
    public CarDamage Damage;
    public DamageParts.m_DamageNormal DamageNormal;
    public float shatterThreshold;

    float health;
    float maxHealth;

    /// <summary>
    /// A single material for all entries, read from the first renderer's slot; Repair and
    /// TempRepair write it into every listed slot.
    /// </summary>
    Material defaultMaterial;

    public void Repair()
    {
        for (int i = 0; i < Objects.Length; i++)
        {
            Material[] mats = Objects[i].sharedMaterials;
            mats[ObjectIndexes[i]] = defaultMaterial;
            Objects[i].sharedMaterials = mats;
        }
        canShatter = true;
    }

    void Start()
    {
        // Captured at Start, before any shatter, so it holds the undamaged material.
        defaultMaterial = Objects[0].sharedMaterials[ObjectIndexes[0]];
        if (Damage == null)
        {
            Transform m_transform = transform;
            Damage = transform.GetComponent<CarDamage>();
            while (!Damage)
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
    }

    public void FixedUpdate()
    {
        // Repeats the Start lookup on any step where Damage is missing, refreshing the default
        // material too.
        if (!Damage)
        {
            defaultMaterial = Objects[0].sharedMaterials[ObjectIndexes[0]];
            Transform m_transform = transform;
            Damage = transform.GetComponent<CarDamage>();
            while (!Damage)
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
        if (DamageNormal == DamageParts.m_DamageNormal.front)
        {
            health = Damage.frontHealth;
            maxHealth = Damage.maxFrontHealth;
            // E.g. max 100 with shatterThreshold 30 shatters once health is below 70; later calls
            // are ignored through canShatter.
            if (health < maxHealth - shatterThreshold)
            {
                Shatter();
            }
        }
        else if (DamageNormal == DamageParts.m_DamageNormal.back)
        {
            health = Damage.backHealth;
            maxHealth = Damage.maxBackHealth;
            if (health < maxHealth - shatterThreshold)
            {
                Shatter();
            }
        }
        else if (DamageNormal == DamageParts.m_DamageNormal.left)
        {
            health = Damage.leftHealth;
            maxHealth = Damage.maxLeftHealth;
            if (health < maxHealth - shatterThreshold)
            {
                Shatter();
            }
        }
        else if (DamageNormal == DamageParts.m_DamageNormal.right)
        {
            health = Damage.rightHealth;
            maxHealth = Damage.maxRightHealth;
            if (health < maxHealth - shatterThreshold)
            {
                Shatter();
            }
        }
        else
        {
            health = Damage.topHealth;
            maxHealth = Damage.maxTopHealth;
            if (health < maxHealth - shatterThreshold)
            {
                Shatter();
            }
        }
    }
    bool canShatter = true;
    public void Shatter()
    {
        if (canShatter)
        {
            canShatter = false;
            for (int i = 0; i < Objects.Length; i++)
            {
                // Copies the shared array so only slot ObjectIndexes[i] changes; assigning to
                // materials gives the renderer its own material instances.
                Material[] mats = new Material[Objects[i].sharedMaterials.Length];
                for (int j = 0; j < Objects[i].sharedMaterials.Length; j++)
                {
                    mats[j] = Objects[i].sharedMaterials[j];
                }
                mats[ObjectIndexes[i]] = NewMaterial;
                Objects[i].materials = mats;
            }
            // Picks a random glass crash clip and plays it at this position.
            AudioManager.PlayClipAtPoint(AudioManager.instance.GlassCrashSounds[Random.Range(0, AudioManager.instance.GlassCrashSounds.Length)], transform.position, 1, 100);
        }
    }

    /// <summary>
    /// Leaves canShatter false, so FixedUpdate won't shatter again or replay the sound while
    /// temporarily repaired.
    /// </summary>
    public void TempRepair()
    {
        for (int i = 0; i < Objects.Length; i++)
        {
            Material[] mats = Objects[i].sharedMaterials;
            mats[ObjectIndexes[i]] = defaultMaterial;
            Objects[i].sharedMaterials = mats;
        }
    }
    public void RevertTempRepair()
    {
        // Nothing to put back unless the part has shattered.
        if (canShatter)
            return;
        for (int i = 0; i < Objects.Length; i++)
        {
            Material[] mats = new Material[Objects[i].sharedMaterials.Length];
            for (int j = 0; j < Objects[i].sharedMaterials.Length; j++)
            {
                mats[j] = Objects[i].sharedMaterials[j];
            }
            mats[ObjectIndexes[i]] = NewMaterial;
            Objects[i].materials = mats;
        }
    }
}
