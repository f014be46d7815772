/*
 * Server-side health: damage lowers it, and at zero or below it refills to maxHealth and the
 * object returns to its Start position.
 */
using UnityEngine;
using UnityEngine.Networking;

public class PlayerController : NetworkBehaviour {

	public const int maxHealth = 100;
	[SyncVar]
	[HideInInspector]
	public int health;
	private Vector3 startPosition;

	public void Start() {
		if(isServer) {
			health = maxHealth;
			startPosition = transform.position;
		}
	}

	public void takeDamage(int damage) {
		if(!isServer)
			return;

		health = health - damage;
		if(health <= 0) {
			health = maxHealth;
			transform.position = startPosition;
		}
	}
}
