/*
 * Moves an ordinary zombie toward the nearest player, jumps over ground in its way, hurts players
 * in front of it and plays footsteps. The server chooses target in Update, and the SyncVar shares
 * it. FixedUpdate has no server check and sets the Rigidbody2D velocity on any instance where
 * target is set.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ZombieMovement : NetworkBehaviour {

	public float speed = 6f;
	public float jumpPower = 8f;
	public int damage = 3;

	private int direction = 0;
	private bool grounded = false;

	[SyncVar]
	public GameObject target;

	private Rigidbody2D rb2d;
	private Animator anim;

	public AudioClip footstep;
	private Vector2 lastPosition;

	void Awake () {
		rb2d = GetComponent<Rigidbody2D>();
		anim = GetComponent<Animator>();
	}

	void getTarget() {
		GameObject[] targets = GameObject.FindGameObjectsWithTag("Player");
		GameObject tmp = targets.Length > 0 ? targets [0] : null;
		for (int i = 0; i < targets.Length; i++) {
			if(Vector3.Distance (tmp.transform.position, transform.position) > Vector3.Distance (targets[i].transform.position, transform.position)) {
				tmp = targets [i];
			}
		}
		target = tmp;
	}

	void Update () {
		// This runs on every instance, before the server check. lastPosition updates only while
		// grounded, so a step sounds after 1.3 units of travel that end on the ground.
		if (Vector2.Distance (lastPosition, transform.position) >= 1.3f) {
			if(grounded) {
				AudioSource.PlayClipAtPoint (footstep, transform.position);
				lastPosition = transform.position;
			}
		}

		if (!isServer)
			return;
		
		if(target == null) {
			getTarget ();
		}
	}
	
	void FixedUpdate() {
		if (target == null)
			return;

		float moveVelocity = 0f;
		bool jump = false;

		if (target.transform.position.x < transform.position.x) {
			moveVelocity = -1f * speed;
			anim.SetInteger ("direction", -1);
			direction = -1;
		} else if (target.transform.position.x > transform.position.x) {
			moveVelocity = 1f * speed;
			anim.SetInteger ("direction", 1);
			direction = 1;
		} else {
			moveVelocity = 0f;
			anim.SetInteger ("direction", 0);
			direction = 0;
		}

		// With direction 0, when the zombie is level with its target, the ray has no horizontal
		// heading.
		RaycastHit2D[] hit = Physics2D.RaycastAll (transform.position, new Vector2(direction,0), 1);

		// Each hit overwrites jump, so the result follows the last hit in the array.
		for(int i = 0; i < hit.Length; i++) {
			if(hit[i].transform.tag == "Ground") {
				jump = true;
			} else {
				jump = false;
			}

			// A Player within 1 unit ahead takes damage (3 by default) on every physics step it
			// stays in the ray.
			if(hit[i].transform.tag == "Player") {
				hit[i].transform.GetComponent<PlayerController> ().takeDamage (damage);
			}
		}

		Vector2 velocity = new Vector2(moveVelocity, rb2d.velocity.y);

		// This ray is 0.55 units, against the boss's 0.8. grounded keeps its old value when the
		// ray hits nothing and otherwise follows the last hit.
		RaycastHit2D[] gdist = Physics2D.RaycastAll (transform.position, Vector2.down, 0.55f);

		for(int i = 0; i < gdist.Length; i++) {
			if(gdist[i].transform.gameObject != this.gameObject) {
				grounded = true;
			} else {
				grounded = false;
			}
		}
		
		if (jump) {
			if (grounded) {
				velocity.y = jumpPower;
			}
		}

		rb2d.velocity = velocity;
	}
}
