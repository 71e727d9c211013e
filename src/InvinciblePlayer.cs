using UnityEngine;

public class InvinciblePlayer : MonoBehaviour
{

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{
		// Refills health and resets the arrest timer every frame, so the player cannot be wrecked
		// or arrested.
		if (CarDamage.player)
			CarDamage.player.currentHealth = CarDamage.player.maxHealth;
		if (ChaseManager.player)
			ChaseManager.player.ArrestTimer = 3;
	}
}
