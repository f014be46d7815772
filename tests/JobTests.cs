/*
 * Each test rebuilds the scene from a seed, drives it with text commands through Program.Run, and
 * then checks live objects, components and the text that the "state" command prints. Build, Wake
 * and Aim set up the scene. Run treats an empty reply as success. The helpers read static scene
 * state from Program and Engine, so the assembly attribute makes the tests run one at a time
 * rather than side by side.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each job of the game, through the example's scene and commands.
public class JobTests
{
	static GameObject Player => Program.Player;
	/// <summary>
	/// The controller is looked up on each use, so it always belongs to the scene that the latest
	/// build made.
	/// </summary>
	static GameController Game => GameObject.Find("GameController").GetComponent<GameController>();
	static Transform Holder(string name) => GameObject.Find(name).transform;
	static Transform[] Children(Transform t) => Enumerable.Range(0, t.childCount).Select(t.GetChild).ToArray();
	/// <summary>
	/// Only objects active in the hierarchy count, so deactivated objects are left out.
	/// </summary>
	static GameObject[] Live(string name) => Engine.objects.Where(g => g.name == name && g.activeInHierarchy).ToArray();
	/// <summary>
	/// Single throws unless exactly one grass tile has this exact x, so callers pass x values taken
	/// from objects placed on a column.
	/// </summary>
	static float Surface(float x) => Live("Grass").Single(g => g.transform.position.x == x).transform.position.y;
	static string State() => Program.Run("state");

	/// <summary>
	/// Every command must reply with an empty string, so the first command that prints a message
	/// fails the test.
	/// </summary>
	static void Run(params string[] commands)
	{
		foreach (string command in commands)
			Assert.Equal("", Program.Run(command));
	}

	// No more zombies, and the boss and the first zombie held still until a test wakes them.
	static void Build(int seed)
	{
		Program.Build(seed);
		// Zero stops further zombies from spawning; the ones already under the holder are
		// deactivated below.
		Game.maxZombies = 0;
		foreach (Transform t in Children(Holder("ZombieHolder")))
			t.gameObject.SetActive(false);
	}

	// Puts the boss (child 0) or the first zombie (child 1) beside the player and wakes it.
	static GameObject Wake(int child, Vector3 offset)
	{
		GameObject enemy = Holder("ZombieHolder").GetChild(child).gameObject;
		enemy.transform.position = Player.transform.position + offset;
		enemy.SetActive(true);
		return enemy;
	}

	// Runs the commands with nothing written to the error stream, where the engine logs what a script threw.
	static void RunWithoutErrors(params string[] commands)
	{
		var errors = new System.IO.StringWriter();
		System.IO.TextWriter console = System.Console.Error;
		System.Console.SetError(errors);
		Run(commands);
		System.Console.SetError(console);
		Assert.Equal("", errors.ToString());
	}

	static void Aim(Vector3 at)
	{
		// This treats the screen centre as the player's position and turns the world offset into
		// pixels, so a target four units to the right is sent at half the screen width plus four
		// times pixelsPerUnit.
		Vector3 d = (at - Player.transform.position) * Camera.pixelsPerUnit;
		Run($"mouse {Camera.screenWidth / 2 + d.x} {Camera.screenHeight / 2 + d.y}");
	}

	[Fact]
	public void World_columns_are_dirt_under_one_grass_with_decorations_above_and_solid_end_walls()
	{
		Program.Build(1);
		// A lookup gives an empty sequence for an x with no tiles, so the check below fails on
		// gaps instead of throwing.
		var columns = Live("Grass").Concat(Live("Dirt")).ToLookup(t => t.transform.position.x);
		for (int x = -250; x < 250; x++)
		{
			GameObject[] column = columns[x].OrderBy(t => t.transform.position.y).ToArray();
			// The heights must run 0, 1, 2 and so on with no gaps, so each column is a solid stack
			// from y = 0 up.
			Assert.Equal(Enumerable.Range(0, column.Length).Select(y => (float)y), column.Select(t => t.transform.position.y));
			Assert.Equal("Grass", column.Last().name);
			Assert.All(column.SkipLast(1), t => Assert.Equal("Dirt", t.name));
		}
		// Trees and flowers must sit 0.8 above their column's grass, to four decimals.
		Assert.All(Live("Tree").Concat(Live("Flowers")), d => Assert.Equal(Surface(d.transform.position.x) + 0.8f, d.transform.position.y, 4));
		// The walls cover x from -300 to -251 and from 250 to 299, and each column holds 50 dirt
		// tiles that are not triggers.
		foreach (int wall in new[] { -300, 250 })
			Assert.All(Enumerable.Range(wall, 50), x => Assert.Equal(50, columns[x].Count(t => t.name == "Dirt" && !t.GetComponent<BoxCollider2D>().isTrigger)));
	}

	[Fact]
	public void Zombies_arrive_on_the_surface_up_to_maxZombies_and_a_dead_boss_comes_back()
	{
		Program.Build(2);
		Transform holder = Holder("ZombieHolder");
		// Child 1 is the first zombie; it starts one unit above the grass of its column.
		Vector3 first = holder.GetChild(1).position;
		Assert.Equal(Surface(first.x) + 1, first.y);
		Game.maxZombies = 3;
		for (int i = 0; i < 100; i++)
		{
			Run("run 1");
			Assert.True(holder.childCount <= 3);
		}
		Assert.Equal(3, holder.childCount);
		// Child 0 is the boss; after one step the state must show no boss, and after 25 more steps
		// it must show one again.
		Object.Destroy(holder.GetChild(0).gameObject);
		Run("run 1");
		Assert.Contains("zombies 2 boss none ", State());
		Run("run 25");
		Assert.Contains("zombies 2 boss 2500 ", State());
	}

	[Fact]
	public void Crates_arrive_up_to_maxCrates_on_the_surface()
	{
		Program.Build(3);
		Run("run 100");
		Transform[] crates = Children(Holder("CrateHolder"));
		Assert.Equal(Game.maxCrates, crates.Length);
		Assert.All(crates, c => Assert.Equal(Surface(c.position.x) + 0.8f, c.position.y, 4));
		// At x = 1000, outside the built world, a downward cast of length 100 must report -1.
		Assert.Equal(-1, Game.raycastDown(new Vector2(1000, 50), 100));
	}

	[Fact]
	public void Horizontal_walks_with_footsteps_and_Vertical_jumps_only_from_the_ground()
	{
		Build(24);
		Player.GetComponent<BoxCollider2D>().size = new Vector2(0.9f, 0.9f);
		Run("run 50");
		Animator animator = Player.GetComponent<Animator>();
		Rigidbody2D body = Player.GetComponent<Rigidbody2D>();
		float x = Player.transform.position.x;
		int steps = AudioSource.played["footstep"];
		Run("axis Horizontal -1", "run 25");
		// Twenty-five steps to the left move the player 3 units, or 0.12 a step. Ten steps to the
		// right then move it 1.2 units back, which gives x − 1.8 below.
		Assert.Equal(x - 3, Player.transform.position.x, 3);
		Assert.Equal(-1, animator.GetInteger("direction"));
		Assert.Equal(steps + 2, AudioSource.played["footstep"]);
		Run("axis Horizontal 1", "run 10");
		Assert.Equal(x - 1.8f, Player.transform.position.x, 3);
		Assert.Equal(1, animator.GetInteger("direction"));
		Run("axis Horizontal 0", "run 10", "axis Vertical 1", "run 1");
		Assert.Equal(0, animator.GetInteger("direction"));
		// One step after Vertical is pressed, the upward speed is above 7. Ten more steps with the
		// key still held bring it below 7, so the player does not jump again while in the air.
		Assert.True(body.velocity.y > 7);
		Run("run 10");
		Assert.True(body.velocity.y < 7);
	}

	[Fact]
	public void A_zombie_closes_on_the_player_and_bites()
	{
		Build(5);
		Run("run 50");
		// The player is hidden while the zombie wakes, so the zombie's first steps run with no
		// target and must log no errors.
		Player.SetActive(false);
		GameObject zombie = Wake(1, new Vector3(4, 1));
		RunWithoutErrors("run 5");
		Player.SetActive(true);
		PlayerController player = Player.GetComponent<PlayerController>();
		// This waits up to 100 steps for the first bite.
		for (int i = 0; i < 100 && player.health == 100; i++)
			Run("run 1");
		Assert.True(player.health < 100);
		Assert.True(Vector3.Distance(zombie.transform.position, Player.transform.position) < 1.5f);
	}

	[Fact]
	public void The_boss_fires_three_projectiles_at_the_player_that_hurt_it()
	{
		Build(6);
		Run("run 50");
		Player.SetActive(false);
		Wake(0, new Vector3(5, 1));
		RunWithoutErrors("run 5");
		Player.SetActive(true);
		Run("run 2");
		GameObject[] shots = Live("EnemyProjectile");
		Assert.Equal(3, shots.Length);
		// All three shots must fly left, toward the player, faster than 7.
		Assert.All(shots, s => Assert.True(s.GetComponent<Rigidbody2D>().velocity.x < -7));
		Run("run 40");
		Assert.True(Player.GetComponent<PlayerController>().health < 100);
	}

	[Fact]
	public void Damage_lowers_health_and_at_zero_the_player_is_back_at_its_start_with_full_health()
	{
		Build(7);
		// The start position is read before the scene runs, and the reset must bring the player
		// back to it.
		Vector3 start = Player.transform.position;
		Run("run 50");
		PlayerController player = Player.GetComponent<PlayerController>();
		player.takeDamage(30);
		Assert.Equal(70, player.health);
		// 70 more damage takes health from 70 to zero, which resets it to the maximum instead of
		// leaving it at zero.
		player.takeDamage(70);
		Assert.Equal(PlayerController.maxHealth, player.health);
		Assert.Equal(start, Player.transform.position);
	}

	[Fact]
	public void The_equipped_gun_fires_at_its_rate_toward_the_mouse_and_its_bullets_kill_and_vanish_on_the_ground()
	{
		Build(9);
		// Clicking inventory slot 0 equips the pistol held there.
		Run("run 50", "click InventoryPanel 0", "run 1");
		GameObject zombie = Wake(1, new Vector3(4, 0));
		// Speed 0 holds the target still, and a chance of 100 for both items means the roll always
		// drops one.
		zombie.GetComponent<ZombieMovement>().speed = 0;
		zombie.GetComponent<ZombieController>().droppedItemsChance = new[] { 100, 100 };
		Aim(zombie.transform.position);
		Run("button 1", "run 30");
		// Holding the button for 30 steps must produce exactly three pistol shots, which sets the
		// fire rate.
		Assert.Equal(3, AudioSource.played["PistolShot"]);
		Assert.True(zombie.GetComponent<ZombieController>().health < 100);
		Run("run 30", "button 0");
		// The killed zombie must compare equal to null once it is destroyed.
		Assert.True(zombie == null);
		// The drop lands in slot 1, the first empty slot, and may be either item.
		Assert.Matches("inventory 0 [01] -1 -1 -1 ", State());

		Run("run 300");
		// The aim is down and to the right, into the ground: the bullet must exist after one step
		// and be gone within ten.
		Aim(Player.transform.position + new Vector3(3, -2));
		Run("button 1", "run 1", "button 0");
		Assert.Single(Live("Bullet"));
		Run("run 10");
		Assert.Empty(Live("Bullet"));
	}

	[Fact]
	public void A_kill_drops_once_into_the_first_empty_slot_and_only_when_the_roll_meets_a_chance()
	{
		Build(8);
		Run("run 1");
		NetworkInstanceId killer = Player.GetComponent<PlayerInventory>().netId;
		ZombieController zombie = Holder("ZombieHolder").GetChild(1).GetComponent<ZombieController>();
		// A chance of -1 never meets the roll, so this kill must drop nothing.
		zombie.droppedItemsChance = new[] { -1, -1 };
		zombie.takeDamage(ZombieController.maxHealth, killer);
		Assert.Contains("inventory 0 -1 -1 -1 -1 ", State());
		ZombieBossController boss = Holder("ZombieHolder").GetChild(0).GetComponent<ZombieBossController>();
		boss.takeDamage(ZombieBossController.maxHealth, killer);
		// Hurting the dead boss a second time must not drop a second item.
		boss.takeDamage(1, killer);
		Assert.Contains("inventory 0 1 -1 -1 -1 ", State());
	}

	[Fact]
	public void Inventory_slots_show_icons_a_click_equips_received_items_fill_and_Delete_empties()
	{
		Build(10);
		Run("run 1");
		Assert.Contains("InventoryPanel Pistol - - - -", State());
		Run("click InventoryPanel 0", "run 1");
		// The star marks the selected slot, and the equipped pistol is parented to the player's
		// second child.
		Assert.Contains("held Pistol weapon yes\nInventoryPanel *Pistol - - - -", State());
		PlayerInventory inventory = Player.GetComponent<PlayerInventory>();
		Assert.Equal(Player.transform.GetChild(1), inventory.heldItem.transform.parent);
		// Holding Delete for one step empties the selected slot.
		Run("key Delete 1", "run 1", "key Delete 0");
		Assert.Contains("inventory -1 -1 -1 -1 -1 selected 0 held none weapon no\nInventoryPanel *- - - - -", State());
		// Six items alternate between 0 and 1 into five slots. The sixth has no empty slot, and
		// weapon yes follows from the selected slot now holding the pistol.
		for (int i = 0; i < 6; i++)
			inventory.CmdRecieveItem(i % 2);
		Assert.Contains("inventory 0 1 0 1 0 selected 0 held none weapon yes\nInventoryPanel *Pistol Rifle Pistol Rifle Pistol", State());
	}

	[Fact]
	public void Walking_into_a_crate_opens_its_storage_and_a_click_moves_its_item_into_the_inventory()
	{
		Build(11);
		Run("run 100");
		Transform[] crates = Children(Holder("CrateHolder"));
		Storage storage = crates[0].GetComponent<Storage>();
		storage.items = new[] { 1, -1, 0, -1, -1 };
		crates[1].GetComponent<Storage>().items = new[] { 1, -1, 0, -1, -1 };
		// This records the contents of every crate but the first, to show below that changes to
		// one crate leave the others alone.
		int[][] others = crates.Skip(1).Select(c => c.GetComponent<Storage>().items.ToArray()).ToArray();
		Vector3 home = Player.transform.position;
		Player.transform.position = crates[1].position + new Vector3(0, 0.7f);
		Run("run 2");
		Assert.Contains("StoragePanel open Rifle - Pistol - -", State());
		Player.transform.position = home;
		Run("run 2");
		Assert.Contains("StoragePanel closed", State());
		// A second player copy spawned without local-player status stands on the crate, and the
		// panel must stay closed.
		NetworkServer.Spawn(Object.Instantiate(Player, crates[1].position + new Vector3(0, 0.7f), Quaternion.identity));
		Run("run 2");
		Assert.Contains("StoragePanel closed", State());
		Player.transform.position = crates[0].position + new Vector3(0, 0.7f);
		// Slot 0 moves its rifle into the inventory, and slot 1 is empty, so clicking it changes
		// nothing.
		Run("run 2", "click StoragePanel 0", "click StoragePanel 1");
		Assert.Contains("inventory 0 1 -1 -1 -1 ", State());
		// Deleting from another crate's empty slot must leave the open panel showing crate 0's
		// remaining pistol.
		crates[1].GetComponent<Storage>().deleteItem(4);
		Assert.Contains("StoragePanel open - - Pistol - -", State());
		Assert.Equal(new[] { -1, -1, 0, -1, -1 }, storage.items);
		Assert.Equal(others, crates.Skip(1).Select(c => c.GetComponent<Storage>().items));
	}

	[Fact]
	public void Int_arrays_written_to_a_NetworkWriter_read_back_equal_and_null_reads_back_empty()
	{
		// These values cover a negative number, both sides of the one-byte packing limit at 128,
		// and a number that needs several bytes.
		int[] items = { 0, -1, 127, 128, 70000 };
		var writer = new NetworkWriter();
		var empty = new NetworkWriter();
		Unity.GeneratedNetworkCode._WriteArrayInt32_None(writer, items);
		// A null array is written as well, and it must read back as empty rather than null.
		Unity.GeneratedNetworkCode._WriteArrayInt32_None(empty, null);
		Assert.Equal(items, Unity.GeneratedNetworkCode._ReadArrayInt32_None(new NetworkReader(writer.ToArray())));
		Assert.Empty(Unity.GeneratedNetworkCode._ReadArrayInt32_None(new NetworkReader(empty.ToArray())));
	}

	[Fact]
	public void Commands_that_cannot_be_done_get_a_one_line_message()
	{
		Program.Build(12);
		// Each failing command returns a single line ending in a newline, which Run would treat as
		// a failure.
		Assert.Equal("unknown command: jump\n", Program.Run("jump"));
		Assert.Equal("bad command: run x\n", Program.Run("run x"));
		Assert.Equal("bad command: key Space 1\n", Program.Run("key Space 1"));
		Assert.Equal("unknown panel: Backpack\n", Program.Run("click Backpack 0"));
		Assert.Equal("StoragePanel is not open\n", Program.Run("click StoragePanel 0"));
		Assert.Equal("no slot 5 in InventoryPanel\n", Program.Run("click InventoryPanel 5"));
	}
}
