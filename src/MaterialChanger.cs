/*
 * Drives a car's paint material from values stored per car in PlayerPrefs under keys built from
 * CarName: body colour, pearl colour and a material type. The material type picks one of four
 * GraphicsManager shaders, and the colour goes into _AlphaCol with an alpha that depends on the
 * type. Outside the showroom, RestoreDefaults also fills the CustomizerInitializer sliders. Slider
 * moves come back through the Change methods as edits to cached HSB values, and those edits only
 * touch the material until Save stores them.
 */
using UnityEngine;

public class MaterialChanger : MonoBehaviour
{
    public string CarName;

    public Material material;
    /// <summary>
    /// Static handle set by ActiveColor and shared by every MaterialChanger.
    /// </summary>
    public static MaterialChanger Active;

    /// <summary>
    /// Used when no type is stored: 0 gloss, 2 baked matte, 4 pearlescent, and any other value
    /// metallic.
    /// </summary>
    public int defaultMaterialType;
    private int materialType;
    private Color color;
    private Color pearlColor;
    private HSBColor pearlHSB;

    /// <summary>
    /// Working HSB copy of the body colour; only the non-showroom branch of RestoreDefaults fills
    /// it.
    /// </summary>
    private HSBColor HSB;


    public int GetMaterialType
    {
        get
        {
            return materialType;
        }
    }

    void Awake()
    {
        RestoreDefaults();
    }

    public void RestoreDefaults()
    {
        CustomizerInitializer init = CustomizerInitializer.instance;

        // The showroom always shows defaultMaterialType and never touches the sliders.
        if (Showroom.IsShowroom == true)
        {
            // The ' R' key marks a car whose colour was stored before; the showroom then shows the
            // factory colour from the ' Default' keys, not the player's paint.
            if (PlayerPrefs.HasKey(CarName + " R") == true)
            {
                color = new Color(PlayerPrefs.GetFloat(CarName + " Default R"), PlayerPrefs.GetFloat(CarName + " Default G"), PlayerPrefs.GetFloat(CarName + " Default B"));
            }
            else
            {
                // First run for this car: the material's current _AlphaCol becomes the factory
                // colour, stored both as the player colour and as the ' Default' copy.
                PlayerPrefs.SetInt(CarName + "MatType", defaultMaterialType);
                color = material.GetColor("_AlphaCol");
                PlayerPrefs.SetFloat(CarName + " R", color.r);
                PlayerPrefs.SetFloat(CarName + " G", color.g);
                PlayerPrefs.SetFloat(CarName + " B", color.b);
                PlayerPrefs.SetFloat(CarName + " Default R", color.r);
                PlayerPrefs.SetFloat(CarName + " Default G", color.g);
                PlayerPrefs.SetFloat(CarName + " Default B", color.b);
                PlayerPrefs.Save();
            }

            materialType = defaultMaterialType;

            if (materialType == 0)
            {
                material.shader = GraphicsManager.instance.gloss;
            }
            else if (materialType == 2)
            {
                material.shader = GraphicsManager.instance.bakedMatte;
            }
            else if (materialType == 4)
            {
                material.shader = GraphicsManager.instance.pearlescent;
                material.SetColor("_GrazeCol", pearlColor);
            }
            else
            {
                material.shader = GraphicsManager.instance.metallic;
            }

            // Alpha is not stored; it is recomputed from the type each time, e.g. type 3 gives
            // 0.40.
            color.a = GetAlpha(materialType);
            material.SetColor("_AlphaCol", color);
            material.SetFloat("_FresnelCutoff", 0.02f);
        }
        else
        {
            materialType = PlayerPrefs.GetInt(CarName + "MatType", defaultMaterialType);

            if (PlayerPrefs.HasKey(CarName + " R") == true)
            {
                float r = PlayerPrefs.GetFloat(CarName + " R");
                float g = PlayerPrefs.GetFloat(CarName + " G");
                float b = PlayerPrefs.GetFloat(CarName + " B");

                color = new Color(r, g, b);
            }
            else
            {
                PlayerPrefs.SetInt(CarName + "MatType", defaultMaterialType);
                color = material.GetColor("_AlphaCol");
                PlayerPrefs.SetFloat(CarName + " R", color.r);
                PlayerPrefs.SetFloat(CarName + " G", color.g);
                PlayerPrefs.SetFloat(CarName + " B", color.b);
                PlayerPrefs.SetFloat(CarName + " Default R", color.r);
                PlayerPrefs.SetFloat(CarName + " Default G", color.g);
                PlayerPrefs.SetFloat(CarName + " Default B", color.b);
                PlayerPrefs.Save();
            }

            // Pearl colour reads as white (1,1,1) until Save has stored one.
            float pearlR = PlayerPrefs.GetFloat(CarName + "PearlR", 1f);
            float pearlG = PlayerPrefs.GetFloat(CarName + "PearlG", 1f);
            float pearlB = PlayerPrefs.GetFloat(CarName + "PearlB", 1f);

            pearlColor = new Color(pearlR, pearlG, pearlB);

            if (materialType == 0)
            {
                material.shader = GraphicsManager.instance.gloss;
            }
            else if (materialType == 2)
            {
                material.shader = GraphicsManager.instance.bakedMatte;
            }
            else if (materialType == 4)
            {
                material.shader = GraphicsManager.instance.pearlescent;
                material.SetColor("_GrazeCol", pearlColor);
            }
            else
            {
                material.shader = GraphicsManager.instance.metallic;
            }

            color.a = GetAlpha(materialType);
            material.SetColor("_AlphaCol", color);
            material.SetFloat("_FresnelCutoff", 0.02f);


            // Sliders are fed in HSB, and their ranges are reset to 0..1 on every call.
            pearlHSB = HSBColor.FromColor(pearlColor);
            HSB = HSBColor.FromColor(color);

            init.Hue.value = HSB.h;
            init.Hue.maxValue = 1F;
            init.Hue.minValue = 0F;

            init.Saturation.value = HSB.s;
            init.Saturation.maxValue = 1F;
            init.Saturation.minValue = 0F;

            init.Value.value = HSB.b;
            init.Value.maxValue = 1F;
            init.Value.minValue = 0F;

            // Track materials: the brightness track ends at the current hue and saturation at full
            // brightness, and the saturation track ends at the fully saturated hue.
            init.ValueMat.SetColor("_Color2", HSBColor.ToColor(new HSBColor(HSB.h, HSB.s, 1, 1)));
            init.SaturationMat.SetColor("_Color2", HSBColor.ToColor(new HSBColor(HSB.h, 1F, 1F, 1F)));


            init.m_Hue.value = pearlHSB.h;
            init.m_Saturation.value = pearlHSB.s;
            init.m_Value.value = pearlHSB.b;
        }
    }

    /// <summary>
    /// Reloads the stored paint before publishing this instance as Active.
    /// </summary>
    void ActiveColor()
    {
        RestoreDefaults();
        Active = this;
    }

    /// <summary>
    /// Each handler replaces one HSB channel, rebuilds RGB and reapplies the per-type alpha;
    /// nothing is stored until Save.
    /// </summary>
    public void ChangeHue(float Hue)
    {
        HSB.h = Hue;
        color = HSB.ToColor();
        color.a = GetAlpha(materialType);
        this.material.SetColor("_AlphaCol", color);
    }

    public void ChangeSaturation(float Saturation)
    {
        this.HSB.s = Saturation;
        color = this.HSB.ToColor();
        color.a = GetAlpha(materialType);
        material.SetColor("_AlphaCol", color);
    }

    public void ChangeValue(float Value)
    {
        this.HSB.b = Value;
        color = this.HSB.ToColor();
        color.a = GetAlpha(materialType);
        material.SetColor("_AlphaCol", color);
    }

    /// <summary>
    /// Pearl edits go straight to _GrazeCol whatever the current type, with no alpha adjustment.
    /// </summary>
    public void ChangePearlHue(float Hue)
    {
        pearlHSB.h = Hue;
        pearlColor = pearlHSB.ToColor();
        material.SetColor("_GrazeCol", pearlColor);
    }

    public void ChangePearlSaturation(float Saturation)
    {
        pearlHSB.s = Saturation;
        pearlColor = pearlHSB.ToColor();
        material.SetColor("_GrazeCol", pearlColor);
    }

    public void ChangePearlValue(float Value)
    {
        pearlHSB.b = Value;
        pearlColor = pearlHSB.ToColor();
        material.SetColor("_GrazeCol", pearlColor);
    }

    /// <summary>
    /// Writes the keys RestoreDefaults reads and flushes PlayerPrefs; the ' Default' keys are left
    /// as they were.
    /// </summary>
    public void Save()
    {
        PlayerPrefs.SetFloat(CarName + " R", color.r);
        PlayerPrefs.SetFloat(CarName + " G", color.g);
        PlayerPrefs.SetFloat(CarName + " B", color.b);
        PlayerPrefs.SetInt(CarName + "MatType", materialType);

        PlayerPrefs.SetFloat(CarName + "PearlR", pearlColor.r);
        PlayerPrefs.SetFloat(CarName + "PearlG", pearlColor.g);
        PlayerPrefs.SetFloat(CarName + "PearlB", pearlColor.b);

        PlayerPrefs.Save();
    }

    /// <summary>
    /// From 4 the increment gives 5, which wraps to 0. Types 1 and 3 share the metallic shader and
    /// differ only in alpha (0.08 vs 0.40).
    /// </summary>
    public int NextMatType()
    {
        materialType++;

        if (materialType > 4)
        {
            materialType = 0;
        }

        if (materialType == 0)
        {
            this.material.shader = GraphicsManager.instance.gloss;
        }
        else if (materialType == 2)
        {
            this.material.shader = GraphicsManager.instance.bakedMatte;
        }
        else if (materialType == 4)
        {
            this.material.shader = GraphicsManager.instance.pearlescent;
            material.SetColor("_GrazeCol", pearlColor);
        }
        else
        {
            this.material.shader = GraphicsManager.instance.metallic;
        }

        color.a = GetAlpha(materialType);
        material.SetColor("_AlphaCol", color);

        return materialType;
    }

    /// <summary>
    /// From 0 the decrement gives -1, which wraps to 4, the pearlescent type, so pearlColor is
    /// pushed again.
    /// </summary>
    public int PrevMatType()
    {
        materialType--;

        if (materialType < 0)
        {
            materialType = 4;
        }

        if (materialType == 0)
        {
            this.material.shader = GraphicsManager.instance.gloss;
        }
        else if (materialType == 2)
        {
            this.material.shader = GraphicsManager.instance.bakedMatte;
        }
        else if (materialType == 4)
        {
            this.material.shader = GraphicsManager.instance.pearlescent;
            material.SetColor("_GrazeCol", pearlColor);
        }
        else
        {
            this.material.shader = GraphicsManager.instance.metallic;
        }


        color.a = GetAlpha(materialType);
        material.SetColor("_AlphaCol", color);

        return materialType;
    }

    /// <summary>
    /// Returns 0.06 for type 2, 0.40 for type 3 and 0.08 for every other value, including
    /// out-of-range ones.
    /// </summary>
    public static float GetAlpha(int MaterialType)
    {
        if (MaterialType == 2)
            return 0.06F;
        else if (MaterialType == 3)
            return 0.40F;
        else
            return 0.08F;
    }
}
