/*
 * Gives a racer car its look once. A chosen or randomly rolled set of settings picks one part per
 * slot, keeps it and destroys the other candidates. It then adjusts the wheel track and camber,
 * ride height, underglow, paint and wheel material. RandomCustomization builds the settings and
 * passes them to Customize, which returns early on every call after its first. Paint either comes
 * as a supplied material, whose decal UVs a coroutine generates after two end-of-frame waits, or
 * is built from a copy of the default body material. OnDestroy frees the built material and any
 * generated meshes.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System;


public class RacerCustomizer : MonoBehaviour
{
    /// <summary>
    /// Customize's scoop loop starts at index 1, so entry 0 is never shown or destroyed by it.
    /// </summary>
    public GameObject[] RoofScoops = new GameObject[1];
    [HideInInspector]
    public CustomSettings settings;
    [Serializable]
    public struct CustomSettings
    {
        public int frontBumper;
        public int rearBumper;
        public int hood;
        public int spoiler;
        public int side;
        public float camber;
        public float rideHeight;
        public int materialType;
        public Color mainColor;
        public Color secondaryColor;
        public int WheelType;
        public Material Mat;
        public bool Blacked;
        public int RoofScoop;
        public Color NeonColor;
    }
    [Header("Materials")]
    public Material defaultMat;
    public Texture DefaultTexture;
    public Texture BlackedTexture;
    [Header("Parts")]
    public GameObject[] frontBumpers;
    public GameObject[] rearBumpers;
    public GameObject[] hoods;
    public GameObject[] spoilers;
    public GameObject[] sides;
    /// <summary>
    /// Indexed by the chosen side part, so it needs at least as many entries as sides.
    /// </summary>
    public bool[] isWideBody;
    public GameObject WidebodyCollider;
    [Header("Suspension")]
    public Transform[] Wheels;
    /// <summary>
    /// Parallel to Wheels: a true entry moves that wheel toward negative x when widening and
    /// negates its camber, so the two sides mirror each other.
    /// </summary>
    public bool[] negativeMultiplier;
    public Transform body;
    public float minHeight;
    public float maxHeight;
    public Material DefaultWheelMaterial;
    Material newMaterial;
    /// <summary>
    /// Cleared by the first Customize call, which makes customization one-shot per car.
    /// </summary>
    bool canCustomize = true;
    public void RandomCustomization()
    {
        CustomSettings customizationSettings = new CustomSettings();
        customizationSettings.frontBumper = UnityEngine.Random.Range(0, frontBumpers.Length);
        customizationSettings.rearBumper = UnityEngine.Random.Range(0, rearBumpers.Length);
        // Doubled range packs two choices into one value: the even or odd bit picks plain or
        // carbon, and half the value picks the hood. For example, 5 gives hood 2 in carbon.
        customizationSettings.hood = UnityEngine.Random.Range(0, hoods.Length * 2);
        customizationSettings.spoiler = UnityEngine.Random.Range(0, spoilers.Length);
        customizationSettings.side = UnityEngine.Random.Range(0, sides.Length);
        // The integer overload excludes the upper bound, so this gives 0 to 4, matching the shader
        // choices in Customize.
        customizationSettings.materialType = UnityEngine.Random.Range(0, 5);
        customizationSettings.mainColor = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value, MaterialChanger.GetAlpha(0));
        customizationSettings.secondaryColor = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
        customizationSettings.rideHeight = UnityEngine.Random.Range(minHeight, maxHeight);
        // A result of -1 keeps the car's current wheel material, because Customize only applies
        // values above -1.
        customizationSettings.WheelType = UnityEngine.Random.Range(-1, CustomWheels.instance.Wheels.Length);
        // Gives 0 to 2·Length−2. Customize decodes it with a ceiling half, so with two scoop
        // entries the values 0, 1 and 2 mean no scoop, plain scoop 1 and carbon scoop 1.
        customizationSettings.RoofScoop = UnityEngine.Random.Range(0, (RoofScoops.Length * 2) - 1);
        // Camber is rolled only for lowered cars; the integer overload yields 0 to 19 degrees.
        if (customizationSettings.rideHeight < 0)
        {
            customizationSettings.camber = UnityEngine.Random.Range(0, 20);
        }
        else
        {
            customizationSettings.camber = 0;
        }
        customizationSettings.Blacked = UnityEngine.Random.value < 0.5f;
        Customize(customizationSettings);
    }//randomly changes the appearance of this vehicle
    public void Customize(CustomSettings customSettings)
    {
        // Later calls return here, so parts that were already destroyed are never asked for again.
        if (!canCustomize) { return; }
        canCustomize = false;
        settings = customSettings;
        // Same pattern for each slot: the selected index is activated and every other candidate is
        // destroyed. An index outside the array leaves no part in that slot.
        for (int i = 0; i < frontBumpers.Length; i++)
        {
            if (i == customSettings.frontBumper)
            {
                if (frontBumpers[i])
                {
                    frontBumpers[i].SetActive(true);
                }
            }
            else if (frontBumpers[i])
            {
                Destroy(frontBumpers[i]);
            }

        }
        for (int i = 0; i < rearBumpers.Length; i++)
        {
            if (i == customSettings.rearBumper)
            {
                if (rearBumpers[i])
                {
                    rearBumpers[i].SetActive(true);
                }
            }
            else if (rearBumpers[i])
            {
                Destroy(rearBumpers[i]);
            }
        }

        int hoodLength = customSettings.hood;
        bool isHoodCarbon = !(hoodLength % 2 == 0);
        // The integer division already drops the odd bit, so 4 and 5 both select hood 2, and only
        // 5 is carbon.
        hoodLength = Mathf.FloorToInt(hoodLength / 2);
        for (int i = 0; i < hoods.Length; i++)
        {
            if (i == hoodLength)
            {
                if (hoods[i])
                {
                    hoods[i].SetActive(true);
                    MeshRenderer[] renderers = hoods[i].GetComponentsInChildren<MeshRenderer>(true);
                    if (isHoodCarbon)
                    {
                        for (int j = 0; j < renderers.Length; j++)
                        {
                            // Only slots using defaultMat turn carbon. Those renderers then no
                            // longer match defaultMat in the paint scan below, so they keep the
                            // carbon look.
                            if (renderers[j].sharedMaterial == defaultMat)
                            {
                                renderers[j].sharedMaterial = CustomWheels.instance.CarbonFiber;
                            }
                        }
                    }
                }
            }
            else if (hoods[i])
            {
                Destroy(hoods[i]);
            }
        }
        // Even values are carbon, and the index is the value halved and rounded up. For example, 3
        // gives plain scoop 2, and 0 matches no index in the loop, so every scoop from 1 is
        // destroyed.
        int RoofScoopLength = customSettings.RoofScoop;
        bool isCarbon = RoofScoopLength % 2 == 0;
        RoofScoopLength = Mathf.CeilToInt(RoofScoopLength / 2f);
        for (int i = 1; i < RoofScoops.Length; i++)
        {
            if (i == RoofScoopLength)
            {
                RoofScoops[i].SetActive(true);
                MeshRenderer[] renderers = RoofScoops[i].GetComponentsInChildren<MeshRenderer>(true);
                if (isCarbon)
                {
                    for (int j = 0; j < renderers.Length; j++)
                    {
                        if (renderers[j].sharedMaterial == defaultMat)
                        {
                            renderers[j].sharedMaterial = CustomWheels.instance.CarbonFiber;
                        }
                    }
                }
            }
            else if (RoofScoops[i])
            {
                Destroy(RoofScoops[i]);
            }
        }
        
        for (int i = 0; i < spoilers.Length; i++)
        {
            if (i == customSettings.spoiler)
            {
                if (spoilers[i])
                {
                    spoilers[i].SetActive(true);
                }
            }
            else if (spoilers[i])
            {
                Destroy(spoilers[i]);
            }
        }
        for (int i = 0; i < sides.Length; i++)
        {
            if (i == customSettings.side)
            {
                if (sides[i])
                {
                    sides[i].SetActive(true);
                }
            }
            else if (sides[i])
            {
                Destroy(sides[i]);
            }
        }
        CarPhysics phys = GetComponentInParent<CarPhysics>();
        
        BoxCollider[] cols = phys.GetComponentsInChildren<BoxCollider>(true);
        Quaternion rot = phys.transform.rotation;
        phys.transform.rotation = Quaternion.identity;
        if (cols.Length > 0)
        {
            Bounds bounds = cols[0].bounds;
            for (int i = 0; i < cols.Length; i++)
            {
                bounds.Encapsulate(cols[i].bounds);
            }
        }
        phys.transform.rotation = rot;
        // Underglow is spawned only for a mostly opaque neon colour; brightness and alpha are
        // forced to full so only hue and saturation come from the setting.
        if (customSettings.NeonColor.a > 0.5f)
        {
            HSBColor color = HSBColor.FromColor(customSettings.NeonColor);
            color.a = 1;
            color.b = 1;
            NeonUnderglow neon = Instantiate(GraphicsManager.instance.Neon).GetComponent<NeonUnderglow>();
            neon.SetShadow(phys, color.ToColor());
        }

        // A wide body widens every box collider under the car by 0.2 on local x and pushes each
        // wheel 0.1 outward, to the side given by negativeMultiplier.
        if(isWideBody[customSettings.side])
        {
            WidebodyCollider.SetActive(true);
            for(int i=0;i<cols.Length;i++)
            {
                Vector3 size = cols[i].size;
                size.x+=0.2f;
                cols[i].size = size;
            }
            for(int i=0;i<Wheels.Length;i++)
            {
                Vector3 pos = Wheels[i].localPosition;
                if(negativeMultiplier[i])
                {
                    pos.x += -0.1f;
                }
                else
                {
                    pos.x += 0.1f;
                }
                Wheels[i].localPosition = pos;
            }
        }
        else
        {
            WidebodyCollider.SetActive(false);
        }

        // Each wheel is reparented under a new pivot placed at its own position and rotation, then
        // the pivot is rolled about local z by the camber angle, negated on the mirrored side.
        for (int i = 0; i < Wheels.Length; i++)
        {
            Transform parent = new GameObject().transform;
            parent.parent = Wheels[i].parent;
            parent.eulerAngles = Wheels[i].eulerAngles;
            parent.position = Wheels[i].position;
            Wheels[i].parent = parent;
            if (negativeMultiplier[i])
            {
                parent.localEulerAngles = new Vector3(0, 0, customSettings.camber * -1);
            }
            else
            {
                parent.localEulerAngles = new Vector3(0, 0, customSettings.camber);
            }
        }
        // Body roll grows by twice the ride height and is floored at 0.3. For example, a roll of
        // 0.5 with a height of −0.2 gives 0.1, which becomes 0.3.
        float height = Mathf.Clamp(customSettings.rideHeight, minHeight, maxHeight);
        phys.maxBodyRoll += height * 2;
        phys.maxBodyRoll = Mathf.Max(0.3f, phys.maxBodyRoll);
        phys.OffroadPower = 1;
        Vector3 pos2 = body.localPosition;
        pos2.y += height;
        body.localPosition = pos2;

        // Collects every renderer slot still using defaultMat. A renderer with two such slots is
        // added twice, and indices holds the matching slot number at the same position.
        List<MeshRenderer> targetRenderers = new List<MeshRenderer>();
        List<int> indices = new List<int>();
        MeshRenderer[] allRenderers = GetComponentsInChildren<MeshRenderer>(true);
        for (int i = 0; i < allRenderers.Length; i++)
        {
            Material[] mats = allRenderers[i].sharedMaterials;
            for (int ii = 0; ii < mats.Length; ii++)
            {
                if (mats[ii] == defaultMat)
                {
                    targetRenderers.Add(allRenderers[i]);
                    indices.Add(ii);
                }
            }
        }
        // Needs at least one matching slot; the first match supplies the shader and properties
        // that the built material copies.
        Material[] firstMats = targetRenderers[0].sharedMaterials;
        Material oldMaterial = (firstMats[indices[0]]);
        //generate default material
        if (customSettings.Mat)
        {
            newMaterial = customSettings.Mat;
            StartCoroutine(generateUVs());
        }
        else
        {
            newMaterial = new Material(oldMaterial.shader);
            newMaterial.CopyPropertiesFromMaterial(oldMaterial);
            newMaterial.SetFloat("_FresnelCutoff", 0.02f);
            int type = customSettings.materialType;
            // The alpha that goes with the material type is written into the main colour before it
            // is set as _AlphaCol.
            customSettings.mainColor.a = MaterialChanger.GetAlpha(type);
            newMaterial.SetColor("_AlphaCol", customSettings.mainColor);
            // Type 0 is gloss, 2 is matte and 4 is pearlescent with the secondary colour as its
            // graze colour; any other value, such as 1 or 3, is metallic.
            if (type == 0)
            { 
                newMaterial.shader = GraphicsManager.instance.gloss;
            }
            else if (type == 2)
            {
                newMaterial.shader = GraphicsManager.instance.matte;
            }
            else if (type == 4)
            {
                newMaterial.shader = GraphicsManager.instance.pearlescent;
                newMaterial.SetColor("_GrazeCol", customSettings.secondaryColor);
            }
            else
            {
                newMaterial.shader = GraphicsManager.instance.metallic;
            }
            newMaterial.name = gameObject.name;
            if (customSettings.Blacked)
            {
                newMaterial.mainTexture = BlackedTexture;
            }
            else
            {
                newMaterial.mainTexture = DefaultTexture;
            }

            //apply default material
            for (int i = 0; i < targetRenderers.Count; i++)
            {
                Material[] mats = targetRenderers[i].sharedMaterials;
                mats[indices[i]] = newMaterial;
                targetRenderers[i].sharedMaterials = mats;
            }
        }
        if (customSettings.WheelType > -1)
        {
            phys.SetWheelMaterial(CustomWheels.instance.Wheels[customSettings.WheelType]);
        }
    }

    /// <summary>
    /// Generation waits until the end of two frames, so it runs after Customize has returned. The
    /// resulting meshes are kept so OnDestroy can free them.
    /// </summary>
    IEnumerator generateUVs()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        NewMeshes = DecalUVs.Generate(transform,defaultMat,newMaterial);
    }

    void OnDestroy()
    {
        // A supplied material is left alone; only a material built by Customize is destroyed with
        // the car.
        if (!settings.Mat)
        {
            DestroyImmediate(newMaterial);
        }
        if (NewMeshes != null)
        {
            for (int i = 0; i < NewMeshes.Length; i++)
            {
                if (NewMeshes[i])
                {
                    DestroyImmediate(NewMeshes[i]);
                }
            }
        }
    }

    Mesh[] NewMeshes;
}
