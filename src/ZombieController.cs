/*
 * Holds synced health for an ordinary zombie. When server-side damage brings it to zero or below,
 * it rolls a drop, gives it to the killing player and destroys the zombie.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class ZombieController : NetworkBehaviour {

	public int[] droppedItems;
	public int[] droppedItemsChance;

	public const int maxHealth = 100;
	[SyncVar]
	[HideInInspector]
	public int health;
	private bool isLooted;

	public void Start() {
		if(isServer) {
			health = maxHealth;
		}
	}

	public void takeDamage(int damage, NetworkInstanceId damageBy) {
		if(!isServer)
			return;
			
		health = health - damage;
		if(health <= 0) {
			int item = dropItem ();
			if(!isLooted) {
				ClientScene.FindLocalObject (damageBy).GetComponent<PlayerInventory> ().CmdRecieveItem(item);
				isLooted = true;
			}
			Destroy (this.gameObject);
		}
	}

	public int dropItem () {

		List<int> items = new List<int> ();

		// The roll runs from 0 to 100 inclusive. Every item whose chance is at least the roll
		// qualifies, one is picked uniformly, and -1 means none qualified.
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
}
