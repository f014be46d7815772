/*
 * Applies a projectile's damage to the tagged object its trigger enters, then removes the
 * projectile. Zombie hits also pass the shooter's network id, so the zombie can reward that
 * shooter.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class Bullet : MonoBehaviour {

	[HideInInspector]
	public int damage;
	[HideInInspector]
	public NetworkInstanceId parent;

	void OnTriggerEnter2D(Collider2D other) {

		// A collider tagged Zombie goes to ZombieController if it has one, and otherwise to
		// ZombieBossController.
		if(other.tag == "Zombie") {
			ZombieController zc = other.GetComponent<ZombieController> ();
			ZombieBossController zbc = other.GetComponent<ZombieBossController>();
			if(zc != null) {
				other.GetComponent<ZombieController> ().takeDamage(damage, parent);
			} else if(zbc != null) {
				other.GetComponent<ZombieBossController> ().takeDamage(damage, parent);
			}
			Destroy (this.gameObject);
		}
		if(other.tag == "Player") {
			other.GetComponent<PlayerController> ().takeDamage (damage);
			Destroy (this.gameObject);
		}

		if (other.tag == "Ground") {
			Destroy (this.gameObject);
		}
	}
}
