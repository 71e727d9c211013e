/*
 * Every frame rewrites the attached Text with total money, dollar-prefixed, without decimals.
 */
using UnityEngine.UI;
using UnityEngine;

[RequireComponent(typeof(Text))]
public class DisplayCash : MonoBehaviour
{
    Text text;

    void Start()
    {
        text = GetComponent<Text>();
    }

    void Update()
    {
        text.text = "$" + StatsManager.manager.GetTotalMoney().ToString("N0");
    }
}
