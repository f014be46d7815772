// The game's start. It does the host's part that the Unity scene and its NetworkManager did: builds the scene
// and the templates from the game's own classes, with blank placeholder art, starts as host with one local
// player, then reads the player's keys and clicks as typed commands and prints what the screen would show.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public static class Program
{
	/// <summary>
	/// The spawned copy of the player, set by Build and read by State.
	/// </summary>
	public static GameObject Player;

	/// <summary>
	/// A first argument seeds Random; a first argument that isn't an integer throws before any
	/// command is read.
	/// </summary>
	public static void Main(string[] args)
	{
		Build(args.Length > 0 ? int.Parse(args[0]) : (int?)null);
		for (string line; (line = Console.ReadLine()) != null;)
			Console.Write(Run(line));
	}

	public static void Build(int? seed)
	{
		// Makes float.Parse in Run and the 0.00 formats in State use a dot on any machine.
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		// Resets the scene, clock, input, sound counts and network objects, so Build can run again
		// in one process.
		Engine.Clear();
		if (seed != null)
			Random.InitState(seed.Value);

		// Templates sit under this inactive root, so none of them is activeInHierarchy. Step runs
		// none of their scripts, and physics, Find and Count skip them. Instantiate makes
		// root-level copies, which are live.
		Transform prefabs = new GameObject("Prefabs").transform;
		prefabs.gameObject.SetActive(false);
		GameObject dirt = Tile("Dirt", prefabs), grass = Tile("Grass", prefabs);
		GameObject bullet = Shot("Bullet", prefabs), projectile = Shot("EnemyProjectile", prefabs);
		bullet.AddComponent<Bullet>();
		projectile.AddComponent<EnemyProjectile>();
		// With 0.02 s frames and the button held, the Pistol's 0.25 s wait rounds up to 13 frames,
		// or 0.26 s. The Rifle's 1/12 s wait rounds up to 5 frames, so it fires 10 shots a second,
		// not 12.
		GameObject[] guns = { Weapon("Pistol", prefabs, bullet, 25, 4), Weapon("Rifle", prefabs, bullet, 10, 12) };

		GameObject zombie = Body("Zombie", prefabs, "Zombie", 1);
		zombie.AddComponent<ZombieMovement>().footstep = new AudioClip { name = "zombieStep" };
		ZombieController zombieController = zombie.AddComponent<ZombieController>();
		zombieController.droppedItems = new[] { 0, 1 };
		zombieController.droppedItemsChance = new[] { 50, 25 };

		GameObject boss = Body("ZombieBoss", prefabs, "Zombie", 1);
		boss.AddComponent<ZombieBossMovement>().footstep = new AudioClip { name = "bossStep" };
		ZombieBossController bossController = boss.AddComponent<ZombieBossController>();
		bossController.projectile = projectile;
		// Clone remaps this reference to each copy's own ShootPoint, so every boss fires from its
		// own ShootPoint, not the template's.
		bossController.shootPoint = Child("ShootPoint", boss.transform, new Vector2(0, 0.25f)).transform;
		bossController.damage = 5;
		bossController.bulletSpread = 10;
		bossController.shot = new AudioClip { name = "bossShot" };
		bossController.droppedItems = new[] { 1 };
		bossController.droppedItemsChance = new[] { 100 };

		GameObject crate = Child("Crate", prefabs, default);
		// A trigger without a body: physics never moves it and it blocks nothing. It gets trigger
		// messages only when a body's box overlaps it.
		Box(crate, 1.2f, 1, true);
		crate.AddComponent<Crate>();
		Storage storage = crate.AddComponent<Storage>();
		storage.allUsableItems = guns;
		// Clone gives every crate fresh arrays, so crates share no slots or items.
		storage.storageSlots = new GameObject[5];
		storage.items = new int[5];

		GameObject player = Body("Player", prefabs, "Player", 0.9f);
		player.AddComponent<AudioSource>();
		player.AddComponent<PlayerMovement>().footstep = new AudioClip { name = "footstep" };
		PlayerInventory inventory = player.AddComponent<PlayerInventory>();
		inventory.allUsableItems = guns;
		inventory.inventorySlots = new GameObject[5];
		inventory.items = new[] { 0, -1, -1, -1, -1 };
		player.AddComponent<PlayerController>();
		// Camera.main skips the inactive template's camera and finds the copy's, so mouse points
		// are read around the player.
		Child("Main Camera", player.transform, default).AddComponent<Camera>();
		Child("Hand", player.transform, new Vector2(0, 1));

		Transform canvas = new GameObject("Canvas").transform;
		// State reads the panels by child index, so InventoryPanel must stay first and
		// StoragePanel second.
		Panel("InventoryPanel", canvas);
		Panel("StoragePanel", canvas).SetActive(false);

		TerrainGeneration terrain = new GameObject("TerrainGeneration").AddComponent<TerrainGeneration>();
		terrain.dirt = dirt;
		terrain.grass = grass;
		terrain.tree = Child("Tree", prefabs, default);
		terrain.flowers = Child("Flowers", prefabs, default);
		GameController game = new GameObject("GameController").AddComponent<GameController>();
		game.zombie_Obj = zombie;
		game.zombieBoss_Obj = boss;
		game.crate_Obj = crate;
		game.zombieHolder = new GameObject("ZombieHolder").transform;
		game.crateHolder = new GameObject("CrateHolder").transform;

		// Spawn sets the net flags and calls OnStartServer and OnStartClient at once; Start waits
		// for the first run step.
		NetworkServer.Spawn(terrain.gameObject);
		NetworkServer.Spawn(game.gameObject);
		Player = Object.Instantiate(player, new Vector2(0, game.raycastDown(new Vector2(0, 50), 100) + 1), Quaternion.identity);
		// Unlike Spawn, this gives the copy authority and the local-player flag.
		NetworkServer.AddPlayer(Player);
	}

	static GameObject Child(string name, Transform parent, Vector2 at)
	{
		GameObject g = new GameObject(name);
		g.transform.parent = parent;
		g.transform.position = at;
		return g;
	}

	static void Box(GameObject g, float width, float height, bool trigger)
	{
		BoxCollider2D box = g.AddComponent<BoxCollider2D>();
		box.size = new Vector2(width, height);
		box.isTrigger = trigger;
	}

	/// <summary>
	/// Ground boxes have no body, so physics files them by x column and blocks bodies against them.
	/// </summary>
	static GameObject Tile(string name, Transform prefabs)
	{
		GameObject g = Child(name, prefabs, default);
		g.tag = "Ground";
		Box(g, 1, 1, false);
		return g;
	}

	static GameObject Body(string name, Transform prefabs, string tag, float width)
	{
		GameObject g = Child(name, prefabs, default);
		g.tag = tag;
		g.AddComponent<Rigidbody2D>();
		Box(g, width, 1, false);
		g.AddComponent<Animator>();
		return g;
	}

	/// <summary>
	/// No gravity keeps shots straight. A trigger box passes through ground while still getting
	/// trigger messages.
	/// </summary>
	static GameObject Shot(string name, Transform prefabs)
	{
		GameObject g = Child(name, prefabs, default);
		g.AddComponent<Rigidbody2D>().gravityScale = 0;
		Box(g, 0.05f, 0.05f, true);
		return g;
	}

	/// <summary>
	/// The sprite carries the weapon's name, which State's slot lists print.
	/// </summary>
	static GameObject Weapon(string name, Transform prefabs, GameObject bullet, int damage, float fireRate)
	{
		GameObject g = Child(name, prefabs, default);
		g.AddComponent<Item>().itemSprite = new Sprite { name = name };
		Gun gun = g.AddComponent<Gun>();
		gun.bullet = bullet;
		gun.shootPoint = Child("ShootPoint", g.transform, new Vector2(0.5f, 0)).transform;
		gun.damage = damage;
		gun.fireRate = fireRate;
		gun.bulletSpread = 2;
		gun.bulletSpeed = 20;
		gun.shot = new AudioClip { name = name + "Shot" };
		return g;
	}

	static GameObject Panel(string name, Transform canvas)
	{
		GameObject panel = Child(name, canvas, default);
		for (int i = 0; i < 5; i++)
		{
			GameObject slot = Child("Slot", panel.transform, default);
			slot.AddComponent<Image>();
			slot.AddComponent<EventTrigger>();
			Child("Icon", slot.transform, default).AddComponent<Image>();
		}
		return panel;
	}

	// One typed command; what it prints, or a one-line message when it can't be done.
	public static string Run(string line)
	{
		// Empty entries are dropped, so a blank line has no first word and returns nothing.
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		// Missing words, bad numbers and unknown names come back as bad command; other exceptions
		// are not caught here.
		try
		{
			switch (words.FirstOrDefault())
			{
				case null:
					return "";
				case "run":
					// Each step is 0.02 s, so run 50 advances one second; a count of zero or less
					// does nothing.
					for (int n = int.Parse(words[1]); n > 0; n--)
						Engine.Step();
					return "";
				// Any other axis name misses this case and gives unknown command.
				case "axis" when words[1] == "Horizontal" || words[1] == "Vertical":
					Input.axes[words[1]] = float.Parse(words[2]);
					return "";
				case "key":
					KeyCode key = Enum.Parse<KeyCode>(words[1]);
					if (Held(words[2])) Input.keys.Add(key);
					else Input.keys.Remove(key);
					return "";
				case "mouse":
					// These are screen pixels. On the 800 by 600 screen at 32 pixels a unit, mouse
					// 432 300 is one unit right of the camera.
					Input.mousePosition = new Vector3(float.Parse(words[1]), float.Parse(words[2]));
					return "";
				case "button":
					Input.leftButton = Held(words[1]);
					return "";
				case "click":
					return Click(words[1], int.Parse(words[2]));
				case "state":
					return State();
			}
			return "unknown command: " + line + "\n";
		}
		catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is OverflowException)
		{
			return "bad command: " + line + "\n";
		}
	}

	/// <summary>
	/// Anything but 1 or 0 throws FormatException, which Run answers as bad command.
	/// </summary>
	static bool Held(string word) => word == "1" || (word == "0" ? false : throw new FormatException());

	static string Click(string panelName, int slot)
	{
		// Transform.Find also finds inactive children, hence the open check that follows.
		Transform panel = GameObject.Find("Canvas").transform.Find(panelName);
		if (panel == null)
			return "unknown panel: " + panelName + "\n";
		if (!panel.gameObject.activeSelf)
			return panelName + " is not open\n";
		if (slot < 0 || slot >= panel.childCount)
			return "no slot " + slot + " in " + panelName + "\n";
		panel.GetChild(slot).GetComponent<EventTrigger>().OnPointerClick(new BaseEventData());
		return "";
	}

	static string State()
	{
		var o = new StringBuilder();
		Vector3 at = Player.transform.position;
		o.AppendLine($"time {Time.time:0.00}");
		o.AppendLine($"player {at.x:0.00} {at.y:0.00} health {Player.GetComponent<PlayerController>().health}");
		o.AppendLine($"terrain grass {Count("Grass")} dirt {Count("Dirt")} trees {Count("Tree")} flowers {Count("Flowers")}");
		Transform[] holder = Children(GameObject.Find("ZombieHolder").transform), crates = Children(GameObject.Find("CrateHolder").transform);
		// Holder children without ZombieController are left out of the zombie lines. The first
		// child with ZombieBossController gives the boss health, or none if there is no such
		// child.
		ZombieController[] zombies = holder.Select(t => t.GetComponent<ZombieController>()).Where(z => z != null).ToArray();
		ZombieBossController boss = holder.Select(t => t.GetComponent<ZombieBossController>()).FirstOrDefault(b => b != null);
		o.AppendLine($"zombies {zombies.Length} boss {(boss == null ? "none" : boss.health.ToString())} crates {crates.Length} bullets {Count("Bullet")} projectiles {Count("EnemyProjectile")}");
		foreach (ZombieController z in zombies)
			o.AppendLine($"zombie {z.transform.position.x:0.00} {z.transform.position.y:0.00} {z.health}");
		foreach (Transform c in crates)
			o.AppendLine($"crate {c.position.x:0.00} {c.position.y:0.00}");
		o.AppendLine("sounds" + string.Concat(AudioSource.played.Select(p => $" {p.Key} {p.Value}")));
		PlayerInventory inventory = Player.GetComponent<PlayerInventory>();
		o.AppendLine($"inventory {string.Join(" ", inventory.items)} selected {inventory.currentSelected} held {(inventory.heldItem == null ? "none" : inventory.heldItem.name)} weapon {(inventory.hasWeapon() ? "yes" : "no")}");
		Transform canvas = GameObject.Find("Canvas").transform;
		o.AppendLine("InventoryPanel" + Slots(canvas.GetChild(0)));
		o.AppendLine("StoragePanel " + (canvas.GetChild(1).gameObject.activeSelf ? "open" : "closed") + Slots(canvas.GetChild(1)));
		return o.ToString();
	}

	/// <summary>
	/// Copies keep the template's name and the templates aren't active, so this counts live copies
	/// only.
	/// </summary>
	static int Count(string name) => Engine.objects.Count(g => g.name == name && g.activeInHierarchy);

	static Transform[] Children(Transform t) => Enumerable.Range(0, t.childCount).Select(t.GetChild).ToArray();

	/// <summary>
	/// A slot prints * when its Image is exactly blue, then its icon's sprite name, or - when there
	/// is no sprite. For example, a blue slot holding the Pistol reads *Pistol.
	/// </summary>
	static string Slots(Transform panel) => string.Concat(Children(panel).Select(slot =>
	{
		Sprite icon = slot.GetChild(0).GetComponent<Image>().sprite;
		return " " + (slot.GetComponent<Image>().color == Color.blue ? "*" : "") + (icon == null ? "-" : icon.name);
	}));
}
