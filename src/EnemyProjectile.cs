/*
 * Hurts a Player-tagged object it touches by damage and then destroys itself; Ground also destroys
 * it.
 */
using UnityEngine;

public class EnemyProjectile : MonoBehaviour {

	[HideInInspector]
	public int damage;

	void OnTriggerEnter2D(Collider2D other) {
		if(other.tag == "Player") {
			other.GetComponent<PlayerController> ().takeDamage (damage);
			Destroy (this.gameObject);
		}

		if (other.tag == "Ground") {
			Destroy (this.gameObject);
		}
	}
}
