/*
 * Aims a weapon at the mouse and fires it. Only where it has authority, Update turns it toward the
 * cursor's world point. While the left button is held and the wait has passed, it calls CmdShoot,
 * which spawns a bullet carrying damage and parentID, destroys it after 5 seconds and plays the
 * shot.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Gun : NetworkBehaviour {

	public GameObject bullet;
	public Transform shootPoint;
	public int damage;
	public float fireRate;
	public float bulletSpread;
	public float bulletSpeed;
	public AudioClip shot;

	[HideInInspector]
	public NetworkInstanceId parentID;
	private float nextShootTime;

	void Update () {
		if(!hasAuthority)
			return;

		Vector3 displacement = Camera.main.ScreenToWorldPoint (Input.mousePosition) - transform.position;
		float angle = Mathf.Atan2 (displacement.y, displacement.x) * Mathf.Rad2Deg;
		transform.rotation = Quaternion.AngleAxis (angle, Vector3.forward);

		if (Input.GetMouseButton (0) && Time.time >= nextShootTime) {
			CmdShoot ();
			nextShootTime = Time.time + 1 / fireRate;
		}
	}

	[Command]
	void CmdShoot () {
		// The tilt is uniform within plus or minus bulletSpread degrees of the aim.
		GameObject obj = Instantiate (bullet, shootPoint.position, Quaternion.Euler(new Vector3(0, 0, transform.rotation.eulerAngles.z + Random.Range(-bulletSpread, bulletSpread))));
		obj.GetComponent<Rigidbody2D>().velocity = (Vector2)(obj.transform.right * bulletSpeed);
		obj.GetComponent<Bullet> ().damage = damage;
		obj.GetComponent<Bullet> ().parent = parentID;
		NetworkServer.Spawn (obj);
		Destroy (obj, 5);

		AudioSource.PlayClipAtPoint (shot, transform.position);
	}
}
