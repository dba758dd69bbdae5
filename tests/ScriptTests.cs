/*
 * Checks the src scripts by stepping the example's scene and measuring times, distances and bar
 * values. The constructor rebuilds level 0 through Game.Begin for each test; helpers run a fixed
 * count of frames with Run or step until a condition holds with Until. The engine keeps its state
 * in static fields, so tests run one at a time, and since Time.time is never reset, timings count
 * only the frames a test steps itself.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Game;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test builds the example's own scene (level 0) and steps it at the example's frame.
public class ScriptTests {
	readonly playerScript player;

	public ScriptTests() {
		Game.Begin();
		player = All<playerScript>()[0];
	}

	static T[] All<T>() => Object.FindObjectsOfType<T>();

	/// <summary>
	/// Returns the time from its own call to the frame where the condition first holds, that frame
	/// included: true after the third step gives 0.06. Gives up after 999 frames.
	/// </summary>
	static float Until(System.Func<bool> condition) {
		for (int frames = 1; frames < 1000; frames++) {
			Engine.Step(Game.step);
			if (condition()) return frames * Game.step;
		}
		throw new System.TimeoutException();
	}

	static enemyScript FirstEnemy() {
		Until(() => All<enemyScript>().Any());
		return All<enemyScript>()[0];
	}

	/// <summary>
	/// Walks from along t.forward as far as to lies; landing within 0.01 of to means forward points
	/// at it, e.g. from the origin with forward +Z, to (0, 0, 5) lands exactly on it.
	/// </summary>
	static bool Faces(Transform t, Vector3 from, Vector3 to) => Vector3.Distance(from + t.forward * Vector3.Distance(from, to), to) < 0.01f;

	float Gap(Component c) => Vector3.Distance(c.transform.position, player.transform.position);

	[Fact]
	public void SpawnerClonesTheEnemyEverySpawnTime() {
		var spawner = All<enemySpawner>()[0];
		float every = spawner.spawnTime;
		Assert.InRange(Until(() => All<enemyScript>().Any()), every, every + 0.05f);
		var enemy = All<enemyScript>()[0].transform;
		Assert.Equal((spawner.transform.position, spawner.transform.rotation), (enemy.position, enemy.rotation));
		Assert.InRange(Until(() => All<enemyScript>().Length == 2), every, every + 0.05f);
	}

	[Fact]
	public void EnemyWalksAtThePlayerUpToAttackDistance() {
		var enemy = FirstEnemy();
		// About 19.9 from the player at (0, 1, 0), beyond attackDistance, so the 50 frames below
		// are a full second of walking.
		enemy.transform.position = new Vector3(6, 1, 20);
		float before = Gap(enemy);
		Run(50);
		Assert.InRange(before - Gap(enemy), enemy.movementSpeed - 0.05f, enemy.movementSpeed + 0.05f);
		Until(() => Gap(enemy) <= enemy.attackDistance);
		var stop = enemy.transform.position;
		Run(50);
		Assert.Equal(stop, enemy.transform.position);
	}

	[Fact]
	public void EnemyFiresAtTheCameraOncePerFireRate() {
		var enemy = FirstEnemy();
		System.Func<GameObject[]> shots = () => GameObject.FindGameObjectsWithTag("EnemyProjectile");
		Until(() => shots().Any());
		var shot = shots()[0].transform;
		Assert.True(Gap(enemy) <= enemy.attackDistance && Faces(shot, shot.position, GameObject.FindGameObjectsWithTag("MainCamera")[0].transform.position));
		Assert.InRange(Until(() => shots().Length == 2), enemy.fireRate, enemy.fireRate + 0.05f);
	}

	[Fact]
	public void EnemyBelowDieHeightIsRemoved() {
		var enemy = FirstEnemy();
		enemy.transform.position = new Vector3(0, enemy.dieHeight - 1, 20);
		Run(1);
		Assert.Empty(All<enemyScript>());
	}

	[Fact]
	public void SpellHitLeavesTheBodyToGravityForFiveSeconds() {
		var body = FirstEnemy().GetComponent<Rigidbody>();
		Run(1, "Fire1");
		Until(() => !body.isKinematic);
		Assert.True(body.useGravity);
		// With the hit frame already spent, 245 frames reach 4.9 s after it and the body is still
		// present; six more pass the five seconds.
		Run(245);
		Assert.Contains(body, All<Rigidbody>());
		Run(6);
		Assert.DoesNotContain(body, All<Rigidbody>());
	}

	[Fact]
	public void ShotFliesForwardAndGoesOnAHitOrAfterAliveTime() {
		Run(1, "Fire1");
		var shot = All<projectileMove>()[0];
		var start = shot.transform.position;
		Run(25);
		Assert.True(Faces(shot.transform, start, shot.transform.position) && Gap(shot) > 2);
		// The 0.5 adds back the 25 frames run before Until began.
		Assert.InRange(Until(() => !All<projectileMove>().Any()) + 0.5f, shot.aliveTime - 0.05f, shot.aliveTime + 0.05f);
		var body = FirstEnemy().GetComponent<Rigidbody>();
		Run(1, "Fire2");
		Until(() => !body.isKinematic);
		Assert.Empty(All<projectileMove>());
	}

	[Fact]
	public void PlayerStartsWithFullBarsAndNoGameOver() {
		// Set before the first step so the bars start from 50; magic may already regrow 5 * 0.02 =
		// 0.1 in that frame.
		player.maxHealth = player.maxMagic = 50;
		Run(1);
		Assert.Equal(50, player.healthbar.value);
		Assert.InRange(player.magicbar.value, 50, 50.1f);
		Assert.False(player.gameOverScreen.enabled);
	}

	[Fact]
	public void FireSpawnsEachSpellOnItsSideForTenMagic() {
		Run(1);
		Run(1, "Fire1", "Fire2");
		var t = player.transform;
		Vector3 at(float side) => t.position + t.forward * player.projectileForwardSpawnAmount + Vector3.down * player.projectileDownwardSpawnAmount + t.right * (player.projectileHorizontalSpawnAmount * side);
		var spells = All<projectileMove>();
		Assert.Equal(new[] { at(1), at(-1) }, spells.Select(s => s.transform.position));
		Assert.Equal(player.projectile2.GetComponent<projectileMove>().movementSpeed, spells[1].movementSpeed);
		// Two spells at 10 each from 100 gives 80, plus at most one frame's 0.1 of regrowth.
		Assert.InRange(player.magicbar.value, 80, 80.1f);
		// Below the cost of 10, so the Fire1 below adds no spell.
		player.setMagic(9f);
		Run(1, "Fire1");
		Assert.Equal(2, All<projectileMove>().Length);
	}

	[Fact]
	public void MagicRegrowsAtItsRateUpToTheMaximum() {
		Run(1);
		player.setMagic(90f);
		Run(50);
		Assert.InRange(player.magicbar.value - player.magicRegenRate, 89.9f, 90.1f);
		// The assert below expects about 90 after one spell, so magic over 100 must be held to 100
		// before the cost is taken.
		player.setMagic(101f);
		Run(1, "Fire1");
		Assert.InRange(player.magicbar.value, 89.95f, 90.05f);
	}

	void Hit() {
		// Drops a clone of the enemy's shot template on the player, so the next step's contact
		// check reports it to the player as a trigger.
		Object.Instantiate(All<enemySpawner>()[0].whatToSpawn.GetComponent<enemyScript>().projectile, player.transform.position, player.transform.rotation);
		Run(1);
	}

	[Fact]
	public void EnemyShotShowsTheOverlayAndDrainsFifteenHealth() {
		Run(1);
		Hit();
		Assert.True(player.hurtOverlay.enabled);
		Assert.InRange(player.hurtOverlay.color.a, 0.47f, 0.49f);
		Assert.InRange(player.healthbar.value, 97.9f, 98.1f);
		Run(2);
		Hit();
		Run(25);
		Assert.InRange(player.healthbar.value, 77.9f, 78.1f);
		Assert.False(player.hurtOverlay.enabled);
	}

	[Fact]
	public void GameOverShowsThenRebuildsTheLevel() {
		Run(1);
		player.setHealth(0f);
		Run(1, "Fire1");
		Assert.True(player.gameOverScreen.enabled);
		Assert.Empty(All<projectileMove>());
		// Adding one step counts the frame in which the screen appeared; the check flips when Load
		// builds a new player.
		float shown = Until(() => All<playerScript>()[0] != player) + Game.step;
		Assert.InRange(shown, player.gameOverScreenShowLength, player.gameOverScreenShowLength + 0.05f);
		Run(1);
		Assert.Equal(100, All<playerScript>()[0].healthbar.value);
	}
}
