/*
 * Lets a UI event reach the static EnterGarage.Enter.
 */
using UnityEngine;

public class EnterGarageHelper : MonoBehaviour {

    public void enterGarage()
    {
        EnterGarage.Enter();
    }
}
