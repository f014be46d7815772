/*
 * Runs health, loot and a ranged attack for the boss on the server. Update picks the nearest
 * player when there is no target, then fires a three-projectile volley at it at most fireRate
 * times per second. takeDamage lowers the synced health. On death it rolls dropItem and gives the
 * result to the player whose id caused the kill.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class ZombieBossController : NetworkBehaviour {

	public int[] droppedItems;
	public int[] droppedItemsChance;

	public GameObject projectile;
	public Transform shootPoint;
	public int damage;
	public float fireRate = 10f;
	public float bulletSpread;
	public AudioClip shot;

	public GameObject target;

	public const int maxHealth = 2500;
	[SyncVar]
	[HideInInspector]
	public int health;
	private float nextShootTime;
	private bool isLooted;

	public void Start() {
		if(isServer) {
			health = maxHealth;
		}
	}

	void Update () {
		if(!isServer)
			return;

		if(target == null) {
			getTarget ();
		} else {
			if (Time.time >= nextShootTime) {
				if (isServer) {
					shoot (8);
				}
				// With fireRate 10, volleys are at least 0.1 seconds apart.
				nextShootTime = Time.time + 1 / fireRate;
			}
		}
	}

	public void takeDamage(int damage, NetworkInstanceId damageBy) {
		if(!isServer)
			return;
			
		health = health - damage;
		if(health <= 0) {
			int item = dropItem ();
			if(!isLooted) {
				// item is -1 when nothing was rolled. isLooted stops a second lethal hit before
				// destruction from granting another item.
				ClientScene.FindLocalObject (damageBy).GetComponent<PlayerInventory> ().CmdRecieveItem(item);
				isLooted = true;
			}
			Destroy (this.gameObject);
		}
	}

	public int dropItem () {

		List<int> items = new List<int> ();

		// The roll runs from 0 to 100 inclusive. With roll 40 and chances {50, 30, 100}, the first
		// and third items qualify and one is picked uniformly. droppedItemsChance must be at least
		// as long as droppedItems.
		int chance = Random.Range (0, 101);
		for (int i = 0; i < droppedItems.Length; i++) {
			if (chance <= droppedItemsChance [i]) {
				items.Add (droppedItems [i]);
			}
		}

		if (items.Count == 0)
			return -1;

		int itemToDrop = Random.Range (0, items.Count);

		return items [itemToDrop];
	}
	
	void getTarget() {
		GameObject[] targets = GameObject.FindGameObjectsWithTag("Player");
		// With no players, target stays null and Update tries again next frame.
		GameObject tmp = targets.Length > 0 ? targets [0] : null;
		for (int i = 0; i < targets.Length; i++) {
			if(Vector3.Distance (tmp.transform.position, transform.position) > Vector3.Distance (targets[i].transform.position, transform.position)) {
				tmp = targets [i];
			}
		}
		target = tmp;
	}

	public void shoot(int speed) {
		Vector3 displacement = target.transform.position - transform.position;
		float angle = Mathf.Atan2 (displacement.y, displacement.x) * Mathf.Rad2Deg;
		Quaternion rotation = Quaternion.AngleAxis (angle, Vector3.forward);

		for (int i = 0; i < 3; i++) {
			// Each of the three projectiles gets the aimed angle plus its own random offset within
			// ±bulletSpread degrees. It flies along its local right axis and is destroyed after 5
			// seconds.
			GameObject proj = Instantiate (projectile, shootPoint.position, Quaternion.Euler(new Vector3(0, 0, rotation.eulerAngles.z + Random.Range(-bulletSpread, bulletSpread))));
			proj.GetComponent<Rigidbody2D>().velocity = (Vector2)(proj.transform.right * speed);
			proj.GetComponent<EnemyProjectile> ().damage = damage;
			NetworkServer.Spawn (proj);
			Destroy (proj, 5);
		}

		AudioSource.PlayClipAtPoint (shot, transform.position);
	}
}
