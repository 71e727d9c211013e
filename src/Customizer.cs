/*
 * Lets the player preview, buy and install the variants of one car part type, keeping state in
 * PlayerPrefs. The installed index is stored under CarName + PartType, and ownership as 1 under
 * that key plus the index, e.g. "GTHood3". Start records the wheel offsets and may expand Parts
 * with carbon-fibre clones. It then shows the saved variant and marks index 0 owned. The buttons
 * only preview by toggling objects and wheel width; ApplyCurrent stores the choice.
 */
using UnityEngine;

public class Customizer : MonoBehaviour
{
    public static Customizer Current;
    public string CarName;
    public string PartType;
    public item[] Parts;
    public int Index;

    [Header("Widebody Only")]
    public Transform[] Wheels;
    float[] WidebodyPositions;
    public bool[] usePositions;
    float[] defaultPositions;
    private void InitializeCustomizer(string partType)
    {
        if (PartType.Equals(partType))
        {
            Current = this;
        }
    }
    // Use this for initialization
    void Start()
    {
        // In the showroom only index 0 stays visible, and no positions, clones or saved state are
        // touched.
        if (Showroom.IsShowroom)
        {
            if (Parts.Length > 1)
            {
                for (int i = 1; i < Parts.Length; i++)
                {
                    if (Parts[i].Item)
                        Parts[i].Item.SetActive(false);
                }
            }
            return;
        }

        if (Wheels.Length > 0)
        {
            defaultPositions = new float[Wheels.Length];
            WidebodyPositions = new float[Wheels.Length];

            for (int i = 0; i < defaultPositions.Length; i++)
            {
                defaultPositions[i] = Wheels[i].localPosition.x;
                // Widebody pushes each wheel 0.1 outward along local x: -0.8 becomes -0.9, 0.8
                // becomes 0.9, and 0 counts as positive.
                WidebodyPositions[i] = Wheels[i].localPosition.x + (Wheels[i].localPosition.x < 0 ? -0.1f : 0.1f);
            }
        }

        if (PartType.Contains("Hood") && Parts[0].Item)
        {
            // Hoods are doubled. Slot 2i holds the original, and slot 2i + 1 holds a clone under
            // the same parent at the same price, with all child renderers, inactive ones included,
            // using carbon fibre.
            item[] newItems = new item[Parts.Length * 2];
            for (int i = 0; i < Parts.Length; i++)
            {
                item regular = new item();
                regular.Item = Parts[i].Item;
                regular.Price = Parts[i].Price;

                newItems[i * 2] = regular;

                GameObject scoop = Instantiate(Parts[i].Item, Parts[i].Item.transform.parent);

                MeshRenderer[] meshes = scoop.GetComponentsInChildren<MeshRenderer>(true);
                for (int s = 0; s < meshes.Length; s++)
                {
                    meshes[s].sharedMaterial = CustomWheels.instance.CarbonFiber;
                }
                // Because item is a struct, regular was copied into slot 2i, so changing it here
                // leaves that slot pointing at the original.
                regular.Item = scoop;

                newItems[i * 2 + 1] = regular;
            }
            Parts = newItems;
        }

        if (PartType.Contains("Roof Scoop"))
        {
            // Roof scoops drop the original index 0 and leave slot 0 as a default item with no
            // object and price 0. For three parts the result is [empty, part 1, carbon 1, part 2,
            // carbon 2]. Only each clone's root renderer is recoloured.
            item[] newItems = new item[Parts.Length * 2 - 1];
            for (int i = 1; i < Parts.Length; i++)
            {
                item regular = new item();
                regular.Item = Parts[i].Item;
                regular.Price = Parts[i].Price;

                newItems[i * 2 - 1] = regular;

                GameObject scoop = Instantiate(Parts[i].Item, Parts[i].Item.transform.parent);

                MeshRenderer meshes = scoop.GetComponent<MeshRenderer>();
                meshes.sharedMaterial = CustomWheels.instance.CarbonFiber;

                regular.Item = scoop;

                newItems[i * 2] = regular;
            }
            Parts = newItems;
        }

        SetInstalled();
        // The first variant is marked owned on every non-showroom start, so it never has to be
        // bought.
        SetPartOwned(CarName + PartType + 0);
    }

    #region Buttons
    public void NextPart()
    {
        Index++;
        // Index wraps, so moving past the last variant returns to 0; PreviousPart wraps the other
        // way.
        if (Index >= Parts.Length)
            Index -= Parts.Length;

        for (int i = 0; i < Parts.Length; i++)
        {
            if (Parts[i].Item)
                Parts[i].Item.SetActive(false);
        }

        if (Parts[Index].Item)
            Parts[Index].Item.SetActive(true);

        if (Wheels.Length > 0)
        {
            for (int i = 0; i < defaultPositions.Length; i++)
            {
                if (usePositions[Index])
                    Wheels[i].localPosition = new Vector3(WidebodyPositions[i], Wheels[i].localPosition.y, Wheels[i].localPosition.z);
                else
                    Wheels[i].localPosition = new Vector3(defaultPositions[i], Wheels[i].localPosition.y, Wheels[i].localPosition.z);
            }
        }
    }
    public void PreviousPart()
    {
        Index--;
        if (Index < 0)
            Index += Parts.Length;

        for (int i = 0; i < Parts.Length; i++)
        {
            if (Parts[i].Item)
                Parts[i].Item.SetActive(false);
        }

        if (Parts[Index].Item)
            Parts[Index].Item.SetActive(true);

        if (Wheels.Length > 0)
        {
            for (int i = 0; i < defaultPositions.Length; i++)
            {
                if (usePositions[Index])
                    Wheels[i].localPosition = new Vector3(WidebodyPositions[i], Wheels[i].localPosition.y, Wheels[i].localPosition.z);
                else
                    Wheels[i].localPosition = new Vector3(defaultPositions[i], Wheels[i].localPosition.y, Wheels[i].localPosition.z);
            }
        }
    }
    public void PurchaseCurrent()
    {
        // An already-owned part returns here without being installed.
        if (OwnsPart(CarName + PartType + Index))
            return;

        // A successful purchase saves ownership and makes this variant the installed one;
        // otherwise the object found as "InsufficientFunds" is switched on.
        if (StatsManager.manager.Purchase(Parts[Index].Price))
        {
            SetPartOwned(CarName + PartType + Index);
            ApplyCurrent();
        }
        else
            GameObjectExtension.Find("InsufficientFunds").SetActive(true);
    }
    #endregion

    public void SetInstalled()
    {
        // The stored index is used as is, so it must fall within Parts, which for hoods and roof
        // scoops means the expanded array.
        Index = PlayerPrefs.GetInt(CarName + PartType, 0);

        for (int i = 0; i < Parts.Length; i++)
        {
            if (Parts[i].Item)
                Parts[i].Item.SetActive(false);
        }

        if (Parts[Index].Item)
            Parts[Index].Item.SetActive(true);

        if (Wheels.Length > 0)
        {
            for (int i = 0; i < defaultPositions.Length; i++)
            {
                if (usePositions[Index])
                    Wheels[i].localPosition = new Vector3(WidebodyPositions[i], Wheels[i].localPosition.y, Wheels[i].localPosition.z);
                else
                    Wheels[i].localPosition = new Vector3(defaultPositions[i], Wheels[i].localPosition.y, Wheels[i].localPosition.z);
            }
        }
    }
    public void ApplyCurrent()
    {
        PlayerPrefs.SetInt(CarName + PartType, Index);
    }

    #region Static Methods
    [System.Serializable]
    public struct item
    {
        public GameObject Item;
        public int Price;
        public item(GameObject gameobject, int price)
        {
            Item = gameobject;
            Price = price;
        }
    }
    public static bool OwnsPart(string key)
    {
        // A part counts as owned only when its key holds exactly 1; a missing key reads as 0.
        return PlayerPrefs.GetInt(key, 0) == 1;
    }
    public static void SetPartOwned(string key)
    {
        PlayerPrefs.SetInt(key, 1);
        PlayerPrefs.Save();
    }
    #endregion
}
