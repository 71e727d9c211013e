/*
 * Spawns the plate prefab from Resources under a parent and writes random text to its child
 * TextMesh.
 */
using UnityEngine;

public class LicensePlate : MonoBehaviour
{
    public static LicensePlate spawnPlate (Transform parent)
    {
        Transform object_ = Instantiate(Resources.Load <GameObject>("LicensePlate")).transform;

        object_.parent = parent;

        object_.localPosition = Vector3.zero;
        object_.localEulerAngles = Vector3.zero;

        return object_.GetComponent <LicensePlate>();
    }

    public void Randomize ()
    {
        // Three letters then three digits, such as ABC123.
        SetText(RandomLetter() + RandomLetter() + RandomLetter() + RandomNumber() + RandomNumber() + RandomNumber());
    }

    public void RandomizeCop (int biome)
    {
        // The sugarCrush biome gets the RSPD prefix and every other value gets ACPD, followed by
        // two digits.
        switch (biome)
        {
            case ((int)GameObject_Root.Biomes.sugarCrush):
                SetText("RSPD" + RandomNumber() + RandomNumber());
                break;
            default:
                SetText("ACPD" + RandomNumber() + RandomNumber());
                break;
        }
    }

    public static string RandomLetter ()
    {
        // Random.Range's int maximum is exclusive, so 0 to 25 maps onto A to Z.
        return string.Empty + (char)(65 + Random.Range(0,26));
    }

    public static string RandomNumber ()
    {
        return Random.Range(0,10).ToString();
    }

    public void SetText (string text)
    {
        TextMesh m = GetComponentInChildren <TextMesh>();
        m.text = text;
    }
}
