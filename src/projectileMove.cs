using UnityEngine;
using System.Collections;

public class projectileMove : MonoBehaviour {

	//How fast we move and how long until destroy if we miss everything
	public float movementSpeed;
	public float aliveTime;

	// Use this for initialization
	void Start () {
		StartCoroutine (waitAndDestroy ());
	}
	
	// Update is called once per frame
	void Update () {

		//Move forward at our set speed
		GetComponent<Rigidbody>().AddForce(transform.forward*movementSpeed* Time.deltaTime);
	}

	//Wait
	public IEnumerator waitAndDestroy(){
		yield return new WaitForSeconds(aliveTime);
		// Removes shots that hit nothing after aliveTime seconds.
		Destroy (this.gameObject);
	}

	//Destroy on collision;
	void OnCollisionEnter(Collision col){
		// Any collision removes the shot, whatever it hit.
		Destroy (this.gameObject);
	}
}
