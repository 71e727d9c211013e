/*
 * Builds a flat underglow mesh under the car and manages buying, toggling and colouring it. Awake
 * measures the selected car prefab's collider bounds. RestoreDefaults uses those bounds once to
 * create a four-strip child mesh, and on every call it refreshes the purchase and toggle UI and
 * recolours the mesh from stored values. Ownership and the on/off flag live in ArrayPrefs and the
 * colour in PlayerPrefs. ChangeHue and ChangeSaturation preview a colour, Save stores it, and the
 * final colour and active flag are copied into ApplyCustomizations.
 */
using UnityEngine;

public class NeonCustomizer : MonoBehaviour
{
    public static NeonCustomizer instance;
    public string CarName;
    Mesh M;
    /// <summary>
    /// Collider bounds of the selected prefab measured in its own axes; the vertex positions come
    /// from its extents.
    /// </summary>
    Bounds b;
    Color NeonColor;
    float saturation;
    float Hue;
    /// <summary>
    /// One colour per vertex; Unity requires the colors array to match the 16 vertices built in
    /// RestoreDefaults.
    /// </summary>
    Color[] colors = new Color[16];

    void Awake()
    {
        // Showroom instances return at once, so no mesh is built there.
        if (Showroom.IsShowroom)
            return;
        b = GenerateBounds();
        Shader.SetGlobalFloat("_NightBlend", 1f);
        RestoreDefaults();
    }

    void OnEnable()
    {
        if (Showroom.IsShowroom)
            return;
        RestoreDefaults();
    }

    /// <summary>
    /// Publishes this instance and seeds the neon sliders with the freshly loaded hue and
    /// saturation.
    /// </summary>
    void InitializeNeon()
    {
        RestoreDefaults();
        instance = this;
        CustomizerInitializer.instance.NeonHue.value = Hue;
        CustomizerInitializer.instance.NeonSaturation.value = saturation;
    }

    /// <summary>
    /// Reloading from storage drops any unsaved colour preview.
    /// </summary>
    void DeInitializeNeon()
    {
        RestoreDefaults();
        instance = null;
    }

    /// <summary>
    /// If owned, the active flag is flipped; if not, 5000 is charged and the neon is switched on. A
    /// failed purchase shows the funds message and returns without refreshing.
    /// </summary>
    public void ToggleNeon()
    {
        if (ArrayPrefs.GetBool(CarName + "OwnsNeon", false) == true)
        {
            ArrayPrefs.SetBool(CarName + "NeonActive", !ArrayPrefs.GetBool(CarName + "NeonActive"));
        }
        else if (StatsManager.manager.Purchase(5000))
        {
            ArrayPrefs.SetBool(CarName + "OwnsNeon", true);
            ArrayPrefs.SetBool(CarName + "NeonActive", true);
        }
        else
        {
            GameObjectExtension.Find("InsufficientFunds").SetActive(true);
            return;
        }
        RestoreDefaults();
    }

    /// <summary>
    /// Zeroes the prefab's rotation and position so the copies are measured in its own axes, clones
    /// every collider at its world pose, unions their bounds and restores the transform. At least
    /// one collider is required, since element 0 is read unconditionally.
    /// </summary>
    public static Bounds GenerateBounds()
    {
        Transform T = CarChooser.instance.CorrespondingPrefabs[CarChooser.instance.index].transform;
        Collider[] LocalColliders = T.GetComponentsInChildren<Collider>(true);
        Collider[] GlobalColliders = new Collider[LocalColliders.Length];
        Quaternion rot = T.transform.rotation;
        Vector3 pos = T.transform.position;
        T.transform.rotation = Quaternion.identity;
        T.transform.position = Vector3.zero;
        for (int i = 0; i < LocalColliders.Length; i++)
        {
            // Instantiating a Collider clones its whole GameObject, giving a live copy whose
            // bounds can be read.
            GlobalColliders[i] = Instantiate(LocalColliders[i], LocalColliders[i].transform.position, LocalColliders[i].transform.rotation);
        }

        Bounds B = GlobalColliders[0].bounds;
        for (int i = 0; i < GlobalColliders.Length; i++)
        {
            B.Encapsulate(GlobalColliders[i].bounds);
            GlobalColliders[i].gameObject.SetActive(false);
        }

        T.transform.rotation = rot;
        T.transform.position = pos;

        return B;
    }

    public void RestoreDefaults()
    {
        if (ArrayPrefs.GetBool(CarName + "OwnsNeon", false) == true)
        {
            if (ArrayPrefs.GetBool(CarName + "NeonActive") == true)
            {
                CustomizerInitializer.instance.NeonNotPurchased.SetActive(false);
                CustomizerInitializer.instance.NeonOff.SetActive(false);
                CustomizerInitializer.instance.NeonText.text = "Disable";
            }
            else
            {
                CustomizerInitializer.instance.NeonNotPurchased.SetActive(false);
                CustomizerInitializer.instance.NeonOff.SetActive(true);
                CustomizerInitializer.instance.NeonText.text = "Enable";
            }
        }
        else
        {
            CustomizerInitializer.instance.NeonNotPurchased.SetActive(true);
            CustomizerInitializer.instance.NeonOff.SetActive(false);
            CustomizerInitializer.instance.NeonText.text = "$5,000";
        }

        // The mesh is built on the first call only; later calls just recolour it.
        if (M == null)
        {
            Transform t = new GameObject().transform;
            t.parent = transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;

            t.gameObject.AddComponent<MeshRenderer>().sharedMaterial = GraphicsManager.instance.NeonMat;

            M = new Mesh();
            Vector3[] vertices = new Vector3[16];

            // Four quads at y=0, for the +z end, the -z end, the +x side and the -x side. The end
            // strips span 90% of the width and run from 0.5 inside to 0.1 outside the bounds, and
            // the side strips span half the length. With extents x=1 and z=2, vertices 0 and 1 are
            // (-0.9,0,1.5) and (-0.9,0,2.1).
            vertices[0] = new Vector3(-b.extents.x * 0.9F, 0, b.extents.z - 0.5f);
            vertices[1] = new Vector3(-b.extents.x * 0.9F, 0, b.extents.z + 0.1f);
            vertices[2] = new Vector3(b.extents.x * 0.9F, 0, b.extents.z + 0.1f);
            vertices[3] = new Vector3(b.extents.x * 0.9F, 0, b.extents.z - 0.5f);
            vertices[4] = new Vector3(-b.extents.x * 0.9F, 0, -b.extents.z - 0.1f);
            vertices[5] = new Vector3(-b.extents.x * 0.9F, 0, -b.extents.z + 0.5f);
            vertices[6] = new Vector3(b.extents.x * 0.9F, 0, -b.extents.z + 0.5f);
            vertices[7] = new Vector3(b.extents.x * 0.9F, 0, -b.extents.z - 0.1f);
            vertices[8] = new Vector3(b.extents.x - 0.5f, 0, -b.extents.z * 0.5f);
            vertices[9] = new Vector3(b.extents.x - 0.5f, 0, b.extents.z * 0.5f);
            vertices[10] = new Vector3(b.extents.x + 0.1f, 0, b.extents.z * 0.5f);
            vertices[11] = new Vector3(b.extents.x + 0.1f, 0, -b.extents.z * 0.5f);
            vertices[12] = new Vector3(-b.extents.x - 0.1f, 0, -b.extents.z * 0.5f);
            vertices[13] = new Vector3(-b.extents.x - 0.1f, 0, b.extents.z * 0.5f);
            vertices[14] = new Vector3(-b.extents.x + 0.5f, 0, b.extents.z * 0.5f);
            vertices[15] = new Vector3(-b.extents.x + 0.5f, 0, -b.extents.z * 0.5f);

            // Marked dynamic because the colors are rewritten on each refresh and slider move.
            M.MarkDynamic();

            M.vertices = vertices;
            M.uv = NeonUnderglow.UVs;
            M.triangles = NeonUnderglow.Tris;

            t.gameObject.AddComponent<MeshFilter>().mesh = M;
        }

        NeonColor = new Color(PlayerPrefs.GetFloat(CarName + "NeonR", 1), PlayerPrefs.GetFloat(CarName + "NeonG", 1), PlayerPrefs.GetFloat(CarName + "NeonB", 1), 1);

        // An unowned kit reports hue and saturation 0 instead of the stored colour.
        if (ArrayPrefs.GetBool(CarName + "OwnsNeon", false) == false)
        {
            Hue = 0.0F;
            saturation = 0.0F;
        }
        else
        {
            HSBColor NeonHSB = HSBColor.FromColor(NeonColor);
            Hue = NeonHSB.h;
            saturation = NeonHSB.s;
        }

        Color MeshColor = NeonColor;
        // When the neon is off, the mesh is painted Color.clear rather than hidden, and
        // ApplyCustomizations gets the same clear colour.
        if (ArrayPrefs.GetBool(CarName + "NeonActive", false) == false)
        {
            MeshColor = Color.clear;
            ApplyCustomizations.NeonActive = false;
        }
        else
        {
            ApplyCustomizations.NeonActive = true;
        }

        for (int i = 0; i < colors.Length; i++)
        {
            colors[i] = MeshColor;
        }

        ApplyCustomizations.NeonColor = MeshColor;

        M.colors = colors;
    }


    public void ChangeHue(float hue)
    {
        this.Hue = hue;

        // Brightness is fixed at 1. NeonColor updates even while the neon is off, but the mesh is
        // only recoloured while it is active.
        NeonColor = HSBColor.ToColor(new HSBColor(Hue, saturation, 1));

        if (ArrayPrefs.GetBool(CarName + "NeonActive") == false)
        { return; }

        for (int i = 0; i < colors.Length; i++)
        {
            colors[i] = NeonColor;
        }

        M.colors = colors;
    }

    public void ChangeSaturation(float Saturation)
    {
        this.saturation = Saturation;

        NeonColor = HSBColor.ToColor(new HSBColor(Hue, saturation, 1));

        if (ArrayPrefs.GetBool(CarName + "NeonActive") == false)
        { return; }

        for (int i = 0; i < colors.Length; i++)
        {
            colors[i] = NeonColor;
        }

        M.colors = colors;
    }

    /// <summary>
    /// RestoreDefaults then reloads the stored colour and repaints the mesh and UI;
    /// PlayerPrefs.Save is not called here.
    /// </summary>
    public void Save()
    {
        PlayerPrefs.SetFloat(CarName + "NeonR", NeonColor.r);
        PlayerPrefs.SetFloat(CarName + "NeonG", NeonColor.g);
        PlayerPrefs.SetFloat(CarName + "NeonB", NeonColor.b);

        RestoreDefaults();
    }

    void OnDestroy()
    {
        // A mesh created with new Mesh() is not freed with its GameObject, so it is destroyed
        // explicitly.
        if (M)
        {
            DestroyImmediate(M);
        }
    }
}
