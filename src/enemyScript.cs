using UnityEngine;
using System.Collections;

/// <summary>
/// Walks toward the player until within attackDistance, then fires on a cooldown. After a
/// projectile hit it tips over under physics and is removed.
/// </summary>
public class enemyScript : MonoBehaviour {

	GameObject player;
	GameObject playerCam;
	public float movementSpeed;
	public float dieHeight;
	public float attackDistance;
	public float fireRate;
	public Rigidbody projectile;
	public float projectileForwardSpawnAmount;
	public float projectileDownwardSpawnAmount;
	public float projectileHorizAmount;

	bool dead;
	float lastFire;

	// Use this for initialization
	void Start () {
		//Get the player and camera
		player = GameObject.FindGameObjectsWithTag ("Player") [0];
		playerCam = GameObject.FindGameObjectsWithTag ("MainCamera") [0];
	}
	
	// Update is called once per frame
	void Update () {
		// Once dead, skipping all of this leaves the body to gravity and torque instead of being
		// turned and moved each frame.
		if (!dead) {

			//Look at the player
			transform.LookAt (player.transform.position);

			//If we are far from over enemy move towards it
			if (Vector3.Distance (player.transform.position, transform.position) > attackDistance) {
				// Moves along forward, which LookAt has just pointed at the player.
				transform.position += transform.forward * movementSpeed * Time.deltaTime;
			} 

			//Otherwise, fire at the player if enough time has passed
			else if (lastFire + fireRate < Time.time) {
				// The spawn point is offset forward, down and sideways from the enemy so the shot
				// does not start inside its own collider.
				Rigidbody projectileInst = (Rigidbody)Instantiate (projectile, transform.position + transform.forward * projectileForwardSpawnAmount + Vector3.down * projectileDownwardSpawnAmount + transform.right*projectileHorizAmount, transform.rotation);

				//Look at the camera for realistic firing
				projectileInst.transform.LookAt (playerCam.transform.position);
				// Firing requires fireRate seconds to have passed since this time.
				lastFire = Time.time;
			}

			//If we fall off die
			if (transform.position.y <= dieHeight) {
				Destroy (this.gameObject);
			}
		}
	}

	//If anything collides with us
	void OnCollisionEnter(Collision col){

		//If it was a projectile, die
		if (col.collider.tag == "Projectile") {
			// Runs as a coroutine because die waits before destroying the body.
			StartCoroutine (die ());
		}
	}

	public IEnumerator die(){

		//Turn on regular phisycs settings
		dead = true;
		// Switching to non-kinematic with gravity lets the torque and falling take effect.
		Rigidbody rb = GetComponent<Rigidbody> ();
		rb.useGravity = true;
		rb.isKinematic = false;

		//Rotate so we look dead
		rb.AddTorque (transform.right * -2000);

		//Wait 5 seconds and destroy the body
		yield return new WaitForSeconds (5);
		// Five seconds after the hit, leaving the body visible until then.
		Destroy (this.gameObject);
	}
}
