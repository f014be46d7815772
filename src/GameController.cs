/*
 * Spawns zombies, one boss and crates on the server at random x positions resting on the ground.
 * The two coroutines start with the server and loop forever. Each tick places an object at the
 * height raycastDown finds, parents it under a holder and spawns it to clients, and the holder's
 * child count caps the total.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class GameController : NetworkBehaviour {

	public GameObject zombie_Obj;
	public GameObject zombieBoss_Obj;

	public Transform zombieHolder;
	public GameObject crate_Obj;
	public Transform crateHolder;

	public int maxZombies = 20;
	public int zombieSpawnSpeed = 30;

	public int maxCrates = 10;
	public int crateSpawnSpeed = 10;

	private GameObject zombieBoss;

	public override void OnStartServer () {
		StartCoroutine (spawnZombies ());
		StartCoroutine (spawnCrates ());
	}

	IEnumerator spawnZombies () {
		while (true) {

			//Spawn Boss
			if (zombieBoss == null) {
				int x = Random.Range (-100,100);
				// Ground at y 3.7 truncates to 3 and gives spawn y 4. With no ground hit, the -1
				// result gives y 0.
				Vector2 spawn = new Vector2 (x, (int)raycastDown (new Vector2 (x, 50), 100)+1);
				GameObject obj = Instantiate (zombieBoss_Obj, spawn, Quaternion.identity);
				obj.transform.parent = zombieHolder;
				zombieBoss = obj;
				NetworkServer.Spawn (obj);
			}

			if (zombieHolder.childCount < maxZombies) {
				int x = Random.Range (-100,100);
				Vector2 spawn = new Vector2 (x, (int)raycastDown (new Vector2 (x, 50), 100)+1);
					
				GameObject obj = Instantiate (zombie_Obj, spawn, Quaternion.identity);
				obj.transform.parent = zombieHolder;
				NetworkServer.Spawn (obj);
			}
			
			// The default of 30 gives 30/60 = 0.5 seconds between ticks.
			yield return new WaitForSeconds(zombieSpawnSpeed/60f);
		}
	}

	IEnumerator spawnCrates () {
		while (true) {

			if (crateHolder.childCount < maxCrates) {
				int x = Random.Range (-100,100);
				Vector2 spawn = new Vector2 (x, (int)raycastDown (new Vector2 (x, 50), 100) + 0.8f);
					
				GameObject obj = Instantiate (crate_Obj, spawn, Quaternion.identity);
				obj.transform.parent = crateHolder;
				NetworkServer.Spawn (obj);
			}

			// The default of 10 gives about 0.167 seconds between ticks.
			yield return new WaitForSeconds(crateSpawnSpeed/60f);
		}
	}

	public float raycastDown(Vector2 start, float distance) {
		RaycastHit2D[] hit = Physics2D.RaycastAll (start, Vector2.down, distance);

		// Only the first Ground-tagged hit counts; other tags along the ray are skipped.
		for(int i = 0; i < hit.Length; i++) {
			if(hit[i].transform.tag == "Ground") {
				return hit [i].point.y;
			}
		}
		return -1;
	}
}
