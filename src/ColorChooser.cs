using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Paints a traffic, parked or racer car. Every renderer slot that uses BodyMaterial (the prefab's
/// paint) is recorded once, so the slots are still found after something else repaints them.
/// CurrentColor is an index into Colors, -1 for none (the prefab's own paint); PersistentWorld saves
/// and restores it. A car given no colour by the time it starts gets a random one from Colors.
/// </summary>
public class ColorChooser : MonoBehaviour
{
    public Material BodyMaterial;
    public Material[] Colors = new Material[0];

    private int m_CurrentColor = -1;
    private bool chosen;
    private List<Renderer> renderers;
    private List<int> slots;

    public int CurrentColor
    {
        get { return m_CurrentColor; }
        set
        {
            chosen = true;
            m_CurrentColor = (value >= 0 && value < Colors.Length) ? value : -1;
            Paint(m_CurrentColor >= 0 ? Colors[m_CurrentColor] : BodyMaterial);
        }
    }

    /// <summary>
    /// Paints with any material; CurrentColor becomes its place in Colors, or -1 if it is not one.
    /// </summary>
    public void SetColor(Material material)
    {
        chosen = true;
        m_CurrentColor = System.Array.IndexOf(Colors, material);
        Paint(material);
    }

    void Awake()
    {
        FindSlots();
    }

    void Start()
    {
        if (!chosen && Colors.Length > 0)
            CurrentColor = Random.Range(0, Colors.Length);
    }

    void FindSlots()
    {
        renderers = new List<Renderer>();
        slots = new List<int>();
        if (!BodyMaterial)
            return;
        Renderer[] all = GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < all.Length; i++)
        {
            Material[] mats = all[i].sharedMaterials;
            for (int j = 0; j < mats.Length; j++)
            {
                if (mats[j] == BodyMaterial)
                {
                    renderers.Add(all[i]);
                    slots.Add(j);
                }
            }
        }
    }

    void Paint(Material material)
    {
        if (!material)
            return;
        if (renderers == null)
            FindSlots();
        for (int i = 0; i < renderers.Count; i++)
        {
            // Parts may have been destroyed since (RacerCustomizer keeps only the chosen ones).
            if (!renderers[i])
                continue;
            Material[] mats = renderers[i].sharedMaterials;
            mats[slots[i]] = material;
            renderers[i].sharedMaterials = mats;
        }
    }
}
