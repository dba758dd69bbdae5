// Plays the engine's part: builds the scene as level 0 and runs frames from typed commands.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Seconds per frame, so 50 frames make a second; Main turns a typed 1.5 into Math.Round(1.5 /
/// 0.02) = 75 frames.
/// </summary>
public static class Game {
	public const float step = 0.02f;

	public static void Begin() {
		// The builder must be registered before Load, which clears the scene and then calls
		// levels[0]; any later reload of level 0 calls it again.
		Engine.levels[0] = Build;
		Engine.Load(0);
	}

	// Runs that many frames, the buttons pressed in the first.
	public static void Run(int frames, params string[] buttons) {
		// The set is cleared at the end of every Step, so only the first frame sees these buttons;
		// with frames at zero they stay queued for the next Run.
		Engine.buttons.UnionWith(buttons);
		for (int i = 0; i < frames; i++) Engine.Step(step);
	}

	/// <summary>
	/// Bodies made here are not put in Engine.scene unless added later, so on their own they never
	/// update or collide; Instantiate copies them into the scene as needed.
	/// </summary>
	static GameObject Body(string tag, float radius) {
		var body = new GameObject { tag = tag };
		body.AddComponent<Collider>().radius = radius;
		return body;
	}

	static Rigidbody Shot(string tag, float speed) {
		var move = Body(tag, 0.2f).AddComponent<projectileMove>();
		move.movementSpeed = speed;
		move.aliveTime = 3;
		var rb = move.gameObject.AddComponent<Rigidbody>();
		rb.useGravity = false;
		return rb;
	}

	static T Widget<T>() where T : Component, new() => new GameObject().AddComponent<T>();

	static void Build() {
		var cam = new GameObject { tag = "MainCamera" };
		cam.transform.position = new Vector3(0, 1.6f, 0);
		cam.transform.LookAt(new Vector3(0, 1, 30));

		var enemy = Body("Untagged", 1).AddComponent<enemyScript>();
		var body = enemy.gameObject.AddComponent<Rigidbody>();
		// Kinematic, so Simulate leaves the enemy's position to its script; Main reports an enemy
		// that has lost this flag as dead.
		body.isKinematic = true;
		body.useGravity = false;
		enemy.movementSpeed = 4;
		enemy.attackDistance = 10;
		enemy.fireRate = 1.5f;
		enemy.dieHeight = -10;
		enemy.projectile = Shot("EnemyProjectile", 1000);
		enemy.projectileForwardSpawnAmount = 1.5f;
		enemy.projectileDownwardSpawnAmount = 0.5f;
		enemy.projectileHorizAmount = 0.5f;

		var spawner = new GameObject().AddComponent<enemySpawner>();
		spawner.transform.position = new Vector3(0, 1, 30);
		spawner.transform.LookAt(new Vector3(0, 1, 0));
		spawner.spawnTime = 4;
		spawner.whatToSpawn = enemy.gameObject;

		var player = Body("Player", 1).AddComponent<playerScript>();
		// A trigger, so any contact with the player sends OnTriggerEnter to both sides rather than
		// OnCollisionEnter.
		player.GetComponent<Collider>().isTrigger = true;
		player.transform.position = new Vector3(0, 1, 0);
		player.healthbar = Widget<Slider>();
		player.magicbar = Widget<Slider>();
		player.gameOverScreen = Widget<Text>();
		player.hurtOverlay = Widget<Image>();
		player.hurtOverlay.color = new Color(1, 0, 0, 0);
		player.hurtOverlay.enabled = false;
		player.projectile1 = Shot("Projectile", 1000);
		player.projectile2 = Shot("Projectile", 1500);
		player.projectileForwardSpawnAmount = 1;
		player.projectileDownwardSpawnAmount = 0.3f;
		player.projectileHorizontalSpawnAmount = 0.5f;
		player.magicRegenRate = 5;
		player.gameOverScreenShowLength = 3;
		// Only these three join the scene; the enemy and shot templates stay out of it and act
		// only through their clones.
		Engine.scene.AddRange(new[] { cam, spawner.gameObject, player.gameObject });
	}

	static string Shown(Graphic g) => g.enabled ? $"shown {g.color.a:0.00}" : "hidden";

	static void Main() {
		Begin();
		for (string line; (line = System.Console.ReadLine()) != null;) {
			// A typed 0.01 runs no frame, since 0.01 / 0.02 is 0.5 and Math.Round takes it to the
			// even 0.
			if (float.TryParse(line, out float seconds))
				Run((int)System.Math.Round(seconds / step));
			else if (line == "Fire1" || line == "Fire2")
				Run(1, line);
			else {
				System.Console.WriteLine($"cannot read '{line}': skipped");
				continue;
			}
			// Looked up after every command, because a level reload replaces the player with a new
			// object.
			var p = Object.FindObjectsOfType<playerScript>()[0];
			var enemies = Object.FindObjectsOfType<enemyScript>().Select(e => e.transform.position + (e.GetComponent<Rigidbody>().isKinematic ? " walking" : " dead"));
			// Counts shots still in the scene per tag, printed like 2 Projectile, 1
			// EnemyProjectile.
			var shots = Object.FindObjectsOfType<projectileMove>().GroupBy(s => s.tag).Select(g => $"{g.Count()} {g.Key}");
			System.Console.WriteLine($"t={Time.time:0.00} health={p.healthbar.value:0.0} magic={p.magicbar.value:0.0} hurt={Shown(p.hurtOverlay)} gameover={Shown(p.gameOverScreen)} enemies: {string.Join(", ", enemies)}; in flight: {string.Join(", ", shots)}");
		}
	}
}
