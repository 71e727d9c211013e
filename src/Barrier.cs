/*
 * Breaks a barrier apart when something drives through it. The first trigger hit gives each piece
 * a random velocity, based on the hitter's rigidbody velocity plus an upward kick, and a random
 * spin. FixedUpdate then moves the pieces by hand for about 100 physics steps, after which the
 * object deactivates itself. OnDisable puts every piece back so the barrier can be reused.
 */
using UnityEngine;

public class Barrier : MonoBehaviour
{
    public Transform[] BarrierPieces;

    Vector3[] Spins;
    Vector3[] Movements;
    Vector3[] DefaultPositions;

    int counter;
    /// <summary>
    /// Blocks a second crash while pieces are flying; it only becomes true again in OnDisable.
    /// </summary>
    bool canCrash = true;

    private void Awake()
    {
        DefaultPositions = new Vector3[BarrierPieces.Length];
        for (int i = 0; i < DefaultPositions.Length; i++)
            DefaultPositions[i] = BarrierPieces[i].localPosition;
    }

    void OnTriggerEnter(Collider other)
    {
        if (!canCrash) return;
        canCrash = false;
        // The entering collider is expected to have an attached rigidbody.
        Vector3 otherVelocity = other.attachedRigidbody.velocity;
        Movements = new Vector3[BarrierPieces.Length];
        for (int i = 0; i < Movements.Length; i++)
            Movements[i] = otherVelocity * Random.Range(1.1f, 1.2f) + Vector3.up * Random.Range(1f, 5f);
        Spins = new Vector3[BarrierPieces.Length];
        for (int i = 0; i < Spins.Length; i++)
            Spins[i] = new Vector3(Random.Range(-1080, 1080), Random.Range(-1080, 1080), Random.Range(-1080, 1080));
    }

    void FixedUpdate()
    {
        if (canCrash) return;
        float deltaTime = Time.fixedDeltaTime;
        counter++;
        for (int i = 0; i < BarrierPieces.Length; i++)
        {
            BarrierPieces[i].Rotate(Spins[i] * deltaTime);
            // The gravity term grows with counter, so pieces fall faster each step; at counter 100
            // the extra drop per step is 5 times gravity times deltaTime.
            BarrierPieces[i].position += (Movements[i] * deltaTime + Physics.gravity * deltaTime * counter * 0.05f);
        }
        // After 101 steps the barrier disables itself, which triggers the reset in OnDisable.
        if (counter > 100) gameObject.SetActive(false);
    }

    void OnDisable()
    {
        canCrash = true;
        counter = 0;
        for (int i = 0; i < BarrierPieces.Length; i++)
        {
            BarrierPieces[i].localPosition = DefaultPositions[i];
            BarrierPieces[i].localEulerAngles = Vector3.zero;
        }
    }

}
