using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class playerScript : MonoBehaviour {

	//Max/current health, health bar slider, gameover screen text, and the hurt red overlay
	public float maxHealth = 100;
	float health;
	public Slider healthbar;
	public Text gameOverScreen;
	public Image hurtOverlay;

	//How long the gameover screen shows for before restarting
	public float gameOverScreenShowLength;

	//Some variables for when to decrease health and when hurt overlay should be shown
	float reduceHealthAmount = 0F;
	float hurtOverlayAmount;

	//Projectiles we can use
	public Rigidbody projectile1;
	public Rigidbody projectile2;
	public float projectileForwardSpawnAmount;
	public float projectileDownwardSpawnAmount;
	public float projectileHorizontalSpawnAmount;

	//Max/current magic levels, magic bar, and length until magic regens to max
	public float maxMagic = 100;
	public float magicRegenRate;
	float magic;
	public Slider magicbar;

	GameObject playerCam;

	/// <summary>
	/// Runs once the inspector's values are set, so both start full.
	/// </summary>
	void Awake () {
		//Start with full health and magic
		health = maxHealth;
		magic = maxMagic;
	}

	// Use this for initialization
	void Start () {
		//set the magic and health to their max values on the bars
		playerCam = GameObject.FindGameObjectsWithTag("MainCamera")[0];
		magicbar.value = magic; 
		healthbar.value = health;
		gameOverScreen.enabled = false;
	}
	
	// Update is called once per frame
	void Update () {

		//Check if should reduce health or kill user then turn off hurtOverlay
		reduceHealthAndCheckDeath();

		//Regen magic to max
		regenMagic();

		//check for left or right click to fire
		if (Input.GetButtonDown("Fire1")) fire(projectile1, projectileHorizontalSpawnAmount);
		// The second spell uses the negated horizontal offset, so it spawns on the opposite side.
		if (Input.GetButtonDown("Fire2")) fire(projectile2, projectileHorizontalSpawnAmount*-1);
	}

	public void reduceHealthAndCheckDeath(){

		//reduce health slowly if we have more to reduce
		if (reduceHealthAmount > 0) {
			// Damage drains at 100 per second, so a 15-point hit takes about 0.15 s to apply.
			setHealth(health - 100*Time.deltaTime);
			reduceHealthAmount -= 100*Time.deltaTime;
		}

		//hurt overlay
		if(hurtOverlayAmount>0){
			// Alpha falls 1 per second, so the 0.5 starting alpha fades out in about 0.5 s.
			hurtOverlayAmount-=1f*Time.deltaTime;
			Color overlayColor = hurtOverlay.color;
			overlayColor.a = hurtOverlayAmount;
			hurtOverlay.color = overlayColor;
			if(hurtOverlayAmount<=0){
				hurtOverlay.enabled = false;
			}
		}

		//If we are dead, show gameover and restart level
		if (health <= 0 && !gameOverScreen.enabled) StartCoroutine (showGameOver ());
	}

	// Show game over and restart
	public IEnumerator showGameOver(){
		gameOverScreen.enabled = true;

		// Alpha is i/3. With a length of 3 the text fades from 1 to 0. Longer lengths stay fully
		// opaque until fewer than 3 seconds remain.
		for (float i = gameOverScreenShowLength; i > 0; i -= Time.deltaTime) {
			gameOverScreen.color = new Color (1f, 0, 0, i/3);
			yield return new WaitForSeconds (Time.deltaTime);
		}

		//Restart
		Application.LoadLevel (Application.loadedLevel);
	}

	//When you collide with something
	void OnTriggerEnter(Collider other){

		//If it's an enemy projectile, reduce health and set hurt overlay
		if (other.tag == "EnemyProjectile") {
			hurtOverlay.enabled = true;
			hurtOverlayAmount = .5f;
			// A new hit resets the pending damage to 15 rather than adding to what remains.
			reduceHealthAmount = 15;
		}
	}

	//Set the health and the health bar
	public void setHealth(float newHealth){
		health = newHealth;
		healthbar.value = health; 
	}

	//Regen magic. stay at max if max
	public void regenMagic(){
		// Regen can push magic slightly past max, and the next frame clamps it back.
		if (magic > maxMagic) {
			magic = maxMagic;
		} else {
			setMagic(magic + magicRegenRate*Time.deltaTime);
		}
	}

	//fire a projectile with horizAmount variance
	public void fire(Rigidbody projectile, float horizAmount){
		
		//If we have enough magic
		if (magic > 10 && health > 0) {
			//Lower magic
			setMagic(magic - 10);

			//Fire the right projectile
			Instantiate(projectile, transform.position + transform.forward*projectileForwardSpawnAmount + Vector3.down*projectileDownwardSpawnAmount + transform.right*horizAmount, playerCam.transform.rotation);
		}
	}

	//Set the magic and the magic bar
	public void setMagic(float newMagic){
		
		// Each shot costs 10 and needs more than 10 magic.
		magic = newMagic;
			magicbar.value = magic; 
	}
}
