using UnityEngine;
using System.Collections;

public class enemySpawner : MonoBehaviour {
	public float spawnTime;
	public GameObject whatToSpawn;
	public bool waiting;

	// Use this for initialization
	void Start () {
		StartCoroutine(waitAndSpawn ());
	}
	
	// Update is called once per frame
	void Update () {
		// Only one wait runs at a time: waitAndSpawn sets waiting before its first yield. Start's
		// coroutine therefore also keeps Update from starting a second one.
		if (!waiting) {
			StartCoroutine(waitAndSpawn ());
		}
	}

	//Wait and spawn whatever we want to spawn
	public IEnumerator waitAndSpawn(){
		waiting = true;
		yield return new WaitForSeconds (spawnTime);
		// One clone every spawnTime seconds, placed at the spawner's position and rotation.
		Instantiate (whatToSpawn, transform.position, transform.rotation);
		waiting = false;
	}
}
