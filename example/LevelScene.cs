// Builds a level scene from a text map (one character a cell, see the README's legend), as the editor's
// level scenes hold it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Turns each text map in a folder into one or more registered scenes, and builds a scene from its
/// map whenever that scene loads. RegisterAll reads every map once and registers one build callback
/// per scene name. Build parses the option lines and walks the map row by row, turning each
/// character into a configured object under a Level root. It then adds the player, camera, managers
/// and navigation buttons. The helpers make, add and particles keep each object's setup to one
/// call, and buildPlayer assembles the avatar at the start cell.
/// </summary>
public static class LevelScene {
	/// <summary>
	/// Registers every map under example/levels/ by the scene names on its first line ("scenes: A B").
	/// </summary>
	public static void RegisterAll(string folder) {
		// The Grid prefab under Resources, with its sound controller prefab, that a level scene started on
		// its own makes its Grid from.
		GameObject grid = Engine.NewPrefab("Grid"), sound = Engine.NewPrefab("SoundController");
		// The sound prefab gets its component before the Grid prefab refers to it, so the prefab
		// the Grid holds already carries a SoundController.
		sound.AddComponent<SoundController>();
		grid.AddComponent<Grid>().SoundControllerPrefab = sound;
		Resources.Register("Grid", grid);
		// Maps are taken in path order, so scenes register in the same order on every run; only
		// .txt files count.
		foreach (string file in Directory.GetFiles(folder, "*.txt").OrderBy(f => f)) {
			string[] lines = File.ReadAllLines(file);
			// The first seven characters are cut off whatever they are, and the rest is split on
			// spaces with empty entries dropped: "scenes: A  B" gives A and B. A first line
			// shorter than seven characters throws.
			foreach (string name in lines[0].Substring("scenes:".Length).Split(' ', StringSplitOptions.RemoveEmptyEntries)) {
				// Each file's lines array is declared inside the loop, so every callback keeps its
				// own map; a file naming two scenes gives two scenes built from the same lines,
				// each rebuilt anew at every load.
				SceneManager.Register(name, () => Build(lines));
			}
		}
	}

	/// <summary>
	/// SetParent is told not to keep world position, so (x, y, 0) is a position within parent; tag
	/// and layer are set only when passed, and the blank sprite is named after the object.
	/// </summary>
	static GameObject make(string name, Transform parent, float x, float y, string tag = null, string layer = null) {
		var go = new GameObject(name);
		go.transform.SetParent(parent, false);
		go.transform.localPosition = new Vector3(x, y, 0);
		if (tag != null) {
			go.tag = tag;
		}
		if (layer != null) {
			go.layer = LayerMask.NameToLayer(layer);
		}
		go.AddComponent<SpriteRenderer>().sprite = Sprite.Blank(name);
		return go;
	}

	/// <summary>
	/// Returns the component so a caller can set one more member on the result after the callback
	/// has run.
	/// </summary>
	static T add<T>(GameObject go, Action<T> set = null) where T : Component {
		T c = go.AddComponent<T>();
		if (set != null) {
			set(c);
		}
		return c;
	}

	/// <summary>
	/// A one-shot effect as its prefab holds it: not playing on awake, not looping.
	/// </summary>
	static ParticleSystem particles(Transform parent, string name) {
		// The parent is set through a nested initializer on the new object's transform; main is a
		// module struct whose setters write through to the system.
		return add<ParticleSystem>(new GameObject(name) { transform = { parent = parent } }, ps => {
			var main = ps.main;
			main.playOnAwake = false;
			main.loop = false;
		});
	}

	/// <summary>
	/// A private inspector field, as the scene file sets it.
	/// </summary>
	static void setField(object target, string field, object value) {
		// Looks the field up on the runtime type, public or not; if GetField finds no such field
		// it returns null and SetValue then throws.
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
	}

	/// <summary>
	/// Two keys only: a at time 0, b at time 1.
	/// </summary>
	static AnimationCurve curve(float a, float b) {
		return new AnimationCurve(new Keyframe(0, a), new Keyframe(1, b));
	}

	static void Build(string[] lines) {
		// Option lines are those after the first, up to the first line without a colon; each keys
		// on the text before its first colon and keeps only the text between the first and second.
		// A repeated key makes ToDictionary throw.
		var options = lines.Skip(1).TakeWhile(l => l.Contains(':'))
			.ToDictionary(l => l.Split(':')[0].Trim(), l => l.Split(':')[1].Trim());
		// The map starts right after the options; blank lines are dropped, so a blank line between
		// rows leaves no empty row.
		string[] map = lines.Skip(1 + options.Count).Where(l => l.Length > 0).ToArray();
		// Only the key's presence matters; its value is never read.
		bool secret = options.ContainsKey("secret");
		// The Level root holds the sound and splash effect that every 'M' spike's move events
		// share.
		var level = new GameObject("Level").transform;
		add<AudioSource>(level.gameObject);
		var sounds = add<PlayRandomSound>(level.gameObject, p => p.audioClips = new[] { AudioClip.Create("Clip", 1f) });
		var splash = add<SplashStartParticles>(level.gameObject, p => p.bloodPS = particles(level, "Splash"));
		// Stays null until an '@' cell; with several, each makes a start element but only the last
		// is kept, and a map with none fails where buildPlayer is called.
		GameObject start = null;
		for (int row = 0; row < map.Length; row++) {
			// Rows are flipped so the first map line is the top: with 5 rows, row 0 sits at y 4
			// and row 4 at y 0.
			float y = map.Length - 1 - row;
			for (int col = 0; col < map[row].Length; col++) {
				char c = map[row][col];
				float x = col;
				GameObject go;
				// Characters without a case, such as spaces, leave the cell empty.
				switch (c) {
					case '#':
						// A horizontal run of '#' becomes one wall: '###' starting at col 2 gives
						// run 3, a centre at x 3 and a collider 3 wide, and col moves to 4 so the
						// loop's increment resumes at col 5.
						int run = 1;
						while (col + run < map[row].Length && map[row][col + run] == '#') {
							run++;
						}
						go = make("Wall", level, x + (run - 1) / 2f, y, null, "Wall");
						add<BoxCollider2D>(go).size = new Vector2(run, 1);
						col += run - 1;
						break;
					case '/':
					case '\\':
						// 1.41 is about √2, the diagonal of a cell, so the tilted collider spans
						// the cell corner to corner.
						go = make("Slope", level, x, y, null, "Wall");
						go.transform.localRotation = Quaternion.Euler(0, 0, c == '/' ? 45 : -45);
						add<BoxCollider2D>(go).size = new Vector2(1.41f, 0.2f);
						break;
					case '^':
					case 'm':
					case 'M':
						go = make("Spikes", level, x, y, "Hazard", "Hazard");
						add<BoxCollider2D>(go).size = new Vector2(0.9f, 0.9f);
						// Kinematic, so the spikes move only by script and not under gravity or
						// collisions.
						add<Rigidbody2D>(go).isKinematic = true;
						// 'm' moves two units right with the plain move helper; 'M' moves two
						// units up, one second each way.
						if (c == 'm') {
							add<OptimizeIfNotVisible>(go);
							add<DTMoveObjectHelper>(go, h => h.motionEndCoordinates = new Vector3(2, 0, 0));
						} else if (c == 'M') {
							add<DTMoveObjectStartEndDelay>(go, h => {
								h.motionEndCoordinates = new Vector3(0, 2, 0);
								h.moveToEndDuration = 1;
								h.moveToStartDuration = 1;
								// Fresh events are set before listeners are added; StartBegin
								// plays the root's random sound and StartFinish starts its splash
								// particles.
								h.StartBegin = new UnityEngine.Events.UnityEvent();
								h.StartFinish = new UnityEngine.Events.UnityEvent();
								h.EndBegin = new UnityEngine.Events.UnityEvent();
								h.EndFinish = new UnityEngine.Events.UnityEvent();
								h.StartBegin.AddListener(sounds.PlaySound);
								h.StartFinish.AddListener(splash.StartParticles);
							});
						}
						break;
					case 'o':
						go = make("Coin", level, x, y, "Coin");
						add<CircleCollider2D>(go, cc => {
							cc.isTrigger = true;
							cc.radius = 0.3f;
						});
						add<Animator>(go);
						add<AudioSource>(go);
						add<MoveObjectHelper>(go, m => m.yAmplitude = 0.1f);
						add<CoinController>(go).coinParticleSystem = particles(go.transform, "CoinParticles");
						break;
					case 'B':
						go = make("CoinBox", level, x, y);
						add<BoxCollider2D>(go).isTrigger = true;
						add<AudioSource>(go);
						add<CoinBoxHelper>(go, b => {
							b.coinPS = particles(go.transform, "CoinBoxParticles");
							b.coinClips = new[] { AudioClip.Create("Clip", 1f) };
						});
						break;
					case 'k':
						go = make("Key", level, x, y, "Key");
						add<CircleCollider2D>(go).isTrigger = true;
						add<AudioSource>(go);
						add<MoveObjectHelper>(go);
						add<KeyBehavior>(go).keyParticleSystem = particles(go.transform, "KeyParticles");
						break;
					case 's':
					case 'S':
						go = make("ShieldPickUp", level, x, y, "Shield");
						add<CircleCollider2D>(go).isTrigger = true;
						add<MoveObjectHelper>(go);
						add<ShieldPickUpHelper>(go, s => {
							// Only 'S' sets EnableOnPickUp; 's' leaves it false.
							s.EnableOnPickUp = c == 'S';
							s.pickupParticleSystem = particles(go.transform, "Pickup");
							s.sparkParticleSystem = particles(go.transform, "Sparks");
						});
						break;
					case 'c':
						// A 1×2 trigger; the flag child half a unit up starts hidden and is the
						// one object listed in enableOnActivation.
						go = make("Checkpoint", level, x, y, "Checkpoint");
						add<BoxCollider2D>(go, b => {
							b.isTrigger = true;
							b.size = new Vector2(1, 2);
						});
						GameObject flag = make("CheckpointFlag", go.transform, 0, 0.5f);
						flag.SetActive(false);
						add<CheckpointBehavior>(go).enableOnActivation = new[] { flag };
						break;
					case 'P':
						go = make("SecretPortal", level, x, y, "SecretLevel");
						add<CircleCollider2D>(go).isTrigger = true;
						// The target scene comes from the 'portal' option, so a map with a 'P'
						// needs that line or the lookup throws KeyNotFoundException; each portal
						// gets its own LevelInfo.
						var info = ScriptableObject.CreateInstance<LevelInfo>();
						info.sceneName = options["portal"];
						add<SecretLevelPortal>(go).LevelInfo = info;
						break;
					case 'E':
						go = make("Exit", level, x, y, "Exit");
						add<BoxCollider2D>(go);
						add<AnimateTiledTexture>(go).material = new Material((Shader)null);
						break;
					case 't':
						go = make("Shooter", level, x, y, "Hazard", "Hazard");
						// A triangle with its apex up and corners 0.3 from the cell centre; the
						// points are set on the collider that add returns, after the trigger flag.
						add<PolygonCollider2D>(go, p => p.isTrigger = true).points =
							new[] { new Vector2(-0.3f, -0.3f), new Vector2(0.3f, -0.3f), new Vector2(0, 0.3f) };
						add<Rigidbody2D>(go).isKinematic = true;
						add<OneBulletShooterHelper>(go, s => {
							s.speed = 3;
							s.delay = 1;
							s.deathExplosion = particles(go.transform, "ShooterExplosion");
						});
						break;
					case 'x':
						go = make("BreakableProp", level, x, y);
						add<BoxCollider2D>(go).isTrigger = true;
						add<ObjectDestroyedByHazard>(go).crumParticles = particles(go.transform, "Crumbs");
						break;
					case 'K':
						go = make("Skeleton", level, x, y);
						add<SkeletHelper>(go);
						for (int b = 0; b < 3; b++) {
							// Bones stand at local y -0.3, 0 and 0.3 for b 0 to 2; GetChild(b - 1)
							// below relies on the bones being this object's only children, in
							// creation order.
							GameObject bone = make("Bone" + b, go.transform, 0, b * 0.3f - 0.3f, null, "Wall");
							add<BoxCollider2D>(bone).size = new Vector2(0.3f, 0.25f);
							add<Rigidbody2D>(bone);
							add<AudioSource>(bone);
							add<PlayRandomSoundOnCollision>(bone).sounds = new[] { AudioClip.Create("Bones", 1f) };
							// The lowest bone hangs on the world, each other one on the bone below it; bones 0.25 high,
							// 0.3 apart, leave hinged neighbours apart, as a hinge keeps its two bodies from colliding.
							Rigidbody2D below = b > 0 ? go.transform.GetChild(b - 1).GetComponent<Rigidbody2D>() : null;
							add<HingeJoint2D>(bone).connectedBody = below;
						}
						break;
					case 'j':
						go = make("SwingingHazard", level, x, y, "Hazard", "Hazard");
						add<CircleCollider2D>(go).radius = 0.4f;
						add<Rigidbody2D>(go);
						// Hangs from a pivot one unit above its cell; the connected anchor is in world space (no
						// connected body).
						var hinge = add<HingeJoint2D>(go, h => {
							h.anchor = new Vector2(0, 1);
							h.autoConfigureConnectedAnchor = false;
							h.connectedAnchor = new Vector2(x, y + 1);
						});
						// The move helper gets the hinge just made, with an end offset of one unit
						// on x.
						add<DTMoveJointHelper>(go, h => {
							h.joint = hinge;
							h.motionEndCoordinates = new Vector2(1, 0);
						});
						break;
					case '@':
						// The AvatarPosition child keeps its zero local position, so it sits at
						// the start element's origin.
						start = make("StartElement", level, x, y);
						var seat = new GameObject("AvatarPosition").transform;
						seat.SetParent(start.transform, false);
						add<StartElementController>(start).avatarTransform = seat;
						break;
				}
			}
		}
		// The Level root stays at the origin, so the start element's world position is its map
		// cell.
		GameObject player = buildPlayer(level, start.transform.position);
		player.GetComponent<AvatarController>().startElementController = start.GetComponent<StartElementController>();
		player.GetComponent<AvatarController>().isInSecretLevel = secret;
		// Markers half a unit beyond the bottom row and above the top row: with 5 rows, at y -0.5
		// and 4.5, the outer edges of the cells.
		make("DragToLevelBottom", level, 0, -0.5f);
		make("DragToLevelTop", level, 0, map.Length - 0.5f);
		// The camera and the gradient are children of ScreenShake, which holds the ShakerManager.
		var shake = new GameObject("ScreenShake").transform;
		shake.SetParent(level, false);
		add<ShakerManager>(shake.gameObject);
		new GameObject("CameraGradient").transform.SetParent(shake, false);
		var cam = new GameObject("Main Camera") { tag = "MainCamera" };
		cam.transform.SetParent(shake, false);
		// Centred on the first row: 20 cells give x 9.5, midway between cells 0 and 19; z -10
		// places it in front of the cells at z 0. Only the first row's length counts.
		cam.transform.localPosition = new Vector3(map[0].Length / 2f - 0.5f, 0, -10);
		add<Camera>(cam).orthographic = true;
		// A secret map takes its own controller even with a 'camera' option.
		if (secret) {
			add<CameraControllerSecretLevel>(cam, k => {
				k.xOffsetToYMotionUpCurve = curve(0, 1);
				k.yOffsetToYMotionDownCurve = curve(1, 1);
			});
		} else if (options.ContainsKey("camera")) {
			// With the 'camera' option the camera becomes a body without gravity on a spring with
			// damping ratio 1, and a kinematic FlowTarget at the scene root goes to its
			// controller.
			add<Rigidbody2D>(cam).gravityScale = 0;
			add<SpringJoint2D>(cam).dampingRatio = 1;
			GameObject flowTarget = add<Rigidbody2D>(new GameObject("FlowTarget"), r => r.isKinematic = true).gameObject;
			add<CameraControllerResort>(cam).flow_target = flowTarget;
		} else {
			add<CameraControllerYOffsetSampled>(cam, k => {
				k.yOffsetToYMotionUpCurve = curve(1, 1);
				k.yOffsetToYMotionDownCurve = curve(1, 1);
			});
		}
		// These managers and the buttons below are scene roots outside Level.
		add<SplatterManager>(new GameObject("SplatterManager"), m => {
			m.splatterSprites = new[] { Sprite.Blank("Splatter") };
			m.grayscaleMaterial = new Material(Shader.Find("Sprites/Grayscale"));
		});
		add<HazardManager>(new GameObject("HazardManager"));
		var nav = add<NextPrevResetUI>(new GameObject("SceneButtons"));
		var loader = add<LoadNextLevelUiController>(nav.gameObject);
		// Program's click command finds these buttons by name; each is wired straight to a
		// navigation or loader method and has no image or label.
		var buttons = new (string, UnityEngine.Events.UnityAction)[] {
			("NextSceneButton", nav.LoadNext),
			("PreviousSceneButton", nav.LoadPrevious),
			("ReloadButton", nav.Reload),
			("GoToNextSceneButton", loader.goToNextScene),
			("ReloadSceneButton", loader.reloadScene)
		};
		foreach (var b in buttons) {
			add<UnityEngine.UI.Button>(new GameObject(b.Item1)).onClick.AddListener(b.Item2);
		}
	}

	/// <summary>
	/// The avatar as its prefab holds it: every component and child AvatarController looks up.
	/// </summary>
	static GameObject buildPlayer(Transform level, Vector3 position) {
		// Made with make for its tag, layer and position; the sprite renderer make adds is then
		// destroyed.
		GameObject player = make("Player", level, position.x, position.y, "Player", "Avatar");
		UnityEngine.Object.Destroy(player.GetComponent<SpriteRenderer>());
		// Physics gravity is off for the avatar's body.
		add<Rigidbody2D>(player).gravityScale = 0;
		add<CircleCollider2D>(player).radius = 0.4f;
		add<TouchPickerUper>(player);
		GameObject background = make("Background", player.transform, 0, 0);
		add<Animator>(background);
		add<SuperSpriteTrail>(background);
		add<TrailRenderer>(background);
		GameObject shield = make("Shield", player.transform, 0, 0);
		var motion = add<ShieldMotionController>(shield);
		motion.ShieldHitSparks = particles(shield.transform, "ShieldHitSparks");
		// Each of the three private lists gets two curves, one from 0 to 1 and one from 0 to -1.
		foreach (string field in new[] { "m_xCurves", "m_yCurves", "m_rCurves" }) {
			setField(motion, field, new List<AnimationCurve> { curve(0, 1), curve(0, -1) });
		}
		// AvatarController is added last, once the shield controller and its curves exist; its
		// effects are children of the player.
		add<AvatarController>(player, a => {
			a.shieldMotionController = motion;
			a.deathExplosion = particles(player.transform, "DeathExplosion");
			a.shieldParticle = particles(player.transform, "ShieldParticle");
			// Within the collider's contact reach (radius 0.4 + 0.01): a hazard or the exit met head-on is
			// touched before the wall probe can take it for a wall.
			a.wallDetectionRadius = 0.4f;
			a.gravity = 10f;
			a.xJumpSpeed = 15f;
			a.yJumpSpeed = 40f;
		});
		return player;
	}
}
