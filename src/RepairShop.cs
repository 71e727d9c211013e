/*
 * Turns a box zone into a repair point. When the player's position is inside it, Repair is called
 * on every component of the player car and its children, nitro is refilled and a white flash
 * plays. The zone then stays closed for 60 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RepairShop : MonoBehaviour
{
    Bounds bounds;
    FlashTransition flash;

    bool canEnter = true;

    void Start()
    {
        bounds = GetComponent<BoxCollider>().bounds;
        // Only the bounds are kept; containment is tested by hand each fixed step.
        GetComponent<BoxCollider>().enabled = false;
        MiniMapIcons.Request(1, bounds.center);
        flash = GameObjectExtension.Find("WhiteFlashUI").GetComponent<FlashTransition>();
    }

    void FixedUpdate()
    {
        if (!canEnter)
            return;
        if (bounds.Contains(CarPhysics.PlayerTransform.position))
        {
            CarDamage.player.BroadcastMessage("Repair");
            PlayerController.FillNitro();
            flash.Flash();
            StartCoroutine(Cooldown());
        }
    }
    IEnumerator Cooldown()
    {
        canEnter = false;
        yield return new WaitForSeconds(60);
        canEnter = true;
    }
}
