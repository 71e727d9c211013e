using UnityEngine.UI;
using UnityEngine;

public class RecoverVehicle : MonoBehaviour
{
    Button button;
    // Use this for initialization
    void Start()
    {
        button = GetComponent<Button>();
    }

    // Update is called once per frame
    void Update()
    {
        bool setActive = true;
        // Recovery is blocked while any police car is trying to arrest the player.
        if (ChaseManager.player && ChaseManager.player.ArrestAttempters.Count > 0) { setActive = false; }
        button.interactable = setActive;
    }
    public void Recover()
    {
        CarPhysics.Player.RecoverVehicle();
    }
}
