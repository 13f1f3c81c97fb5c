// The engine's part that a host plays: builds the scenes in code, runs the player loop and takes typed
// commands.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program {
	public static int Main(string[] args) {
		string data = Path.Combine(Directory.GetCurrentDirectory(), "savedata"), ads = null, scene = MenuScene.Name, file = null;
		for (int i = 0; i < args.Length; i++) {
			if (args[i] == "--data") {
				data = args[++i];
			} else if (args[i] == "--ads") {
				ads = args[++i];
			} else if (args[i] == "--scene") {
				scene = args[++i];
			} else {
				file = args[i];
			}
		}
		Start(data, ads, scene);
		TextReader input = file != null ? new StreamReader(file) : Console.In;
		string line;
		while ((line = input.ReadLine()) != null) {
			if (!Run(line)) {
				break;
			}
		}
		return 0;
	}

	/// <summary>
	/// Registers the project's settings (layers, queries) and scenes, points saved data at a folder and loads
	/// the first scene.
	/// </summary>
	public static void Start(string dataFolder, string adConditionsUrl, string scene) {
		Engine.Reset();
		Directory.CreateDirectory(dataFolder);
		Application.persistentDataPath = dataFolder;
		string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Wall", "Avatar", "Rope", "Hazard" };
		for (int i = 0; i < layers.Length; i++) {
			if (layers[i] != "") {
				LayerMask.Register(i, layers[i]);
			}
		}
		Physics2D.queriesHitTriggers = false;
		SceneManager.Register(MenuScene.Name, () => MenuScene.Build(adConditionsUrl));
		LevelScene.RegisterAll(Path.Combine(AppContext.BaseDirectory, "levels"));
		SceneManager.LoadScene(scene);
		Engine.Frame();
	}

	/// <summary>
	/// Runs one typed command; false once the application has quit.
	/// </summary>
	public static bool Run(string line) {
		int hash = line.IndexOf('#');
		string[] w = (hash >= 0 ? line.Substring(0, hash) : line).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0) {
			return true;
		}
		switch (w[0]) {
			case "click":
				GameObject go = GameObject.Find(string.Join(" ", w.Skip(1)));
				if (go == null || !go.GetComponent<Button>().interactable) {
					Console.WriteLine("> no active button " + string.Join(" ", w.Skip(1)));
					break;
				}
				Click(go);
				Engine.Frame();
				break;
			case "call":
				Handle(() => Call(w[1], w.Skip(2).ToArray()));
				Engine.Frame();
				break;
			case "set":
				GameObject.Find(w[1]).GetComponent<Scrollbar>().value = float.Parse(w[2], CultureInfo.InvariantCulture);
				break;
			case "tap":
				// The event system delivers the touch to the screen-wide button while it is shown.
				GameObject touch = GameObject.Find("TouchDetectButton");
				if (touch != null && touch.GetComponent<Button>().interactable) {
					Click(touch);
				}
				Input.PressMouse(0);
				Engine.Frame();
				break;
			case "key":
				Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true));
				Engine.Frame();
				break;
			case "wait":
				Engine.RunSeconds(float.Parse(w[1], CultureInfo.InvariantCulture));
				break;
			case "show":
				Console.WriteLine(Show());
				break;
			case "quit":
				Application.Quit();
				break;
			default:
				Console.WriteLine("> unknown command " + w[0]);
				break;
		}
		return !Engine.QuitRequested;
	}

	/// <summary>
	/// A click or touch on a button: selected in the EventSystem, then its onClick.
	/// </summary>
	static void Click(GameObject go) {
		if (EventSystem.current != null) {
			EventSystem.current.SetSelectedGameObject(go);
		}
		Handle(go.GetComponent<Button>().onClick.Invoke);
	}

	/// <summary>
	/// Runs a handler; an exception it throws is logged as the engine logs it, and the run goes on.
	/// </summary>
	static void Handle(Action handler) {
		try {
			handler();
		} catch (Exception e) {
			Exception error = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
			Engine.Errors.Add(error);
			Debug.LogException(error);
		}
	}

	/// <summary>
	/// Calls an ordinary public method (no property accessor) of a loaded component, as an inspector-wired
	/// button or slider does.
	/// </summary>
	public static void Call(string method, string[] args) {
		foreach (MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()) {
			MethodInfo m = mb.GetType().GetMethods()
				.FirstOrDefault(x => x.Name == method && !x.IsSpecialName && x.GetParameters().Length == args.Length);
			if (m == null) {
				continue;
			}
			object[] values = m.GetParameters()
				.Select((p, i) => Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
			m.Invoke(mb, values);
			return;
		}
		Console.WriteLine("> no method " + method);
	}

	/// <summary>
	/// What the show command prints: the game's state as its own classes hold it.
	/// </summary>
	public static string Show() {
		var s = new System.Text.StringBuilder();
		GameUIController ui = Grid.Instance.GameUIController;
		if (ui != null) {
			s.Append("ui: " + ui.publicCurrentState + "\n");
		}
		AvatarController avatar = GlobalVars.AvatarController;
		if (avatar != null) {
			Vector3 p = avatar.transform.position;
			s.AppendFormat(CultureInfo.InvariantCulture, "avatar: {0} at ({1:0.00}, {2:0.00}) deaths {3} checkpoint {4}\n",
				avatar.publicCurrentState, p.x, p.y, avatar.NumberOfDeaths, avatar.CheckpointIndex);
		}
		PlayerPrefsHelper prefs = Grid.Instance.PlayerPrefsHelper;
		if (prefs != null) {
			s.AppendFormat("coins {0} shields {1} score {2} avatar id {3} easy {4}\n", prefs.TotalCurrency, prefs.TotalShields,
				prefs.TotalScore, PlayerPrefsHelper.AvatarId, PlayerPrefsHelper.DifficultyIsEasy);
			foreach (WorldInfoSerializable world in prefs.PersistentConfiguration.GameWorlds) {
				s.Append(world.WorldName + " stars " + world.UnlockedStars + ":");
				foreach (LevelInfoSerialisable l in world.WorldLevels) {
					s.AppendFormat(" {0}[{1}{2}{3} key {4} star {5} best {6}]", l.SceneName, l.IsUnlocked ? "unlocked" : "locked",
						l.isFinished ? " finished" : "", l.isFinishedHard ? " hard" : "", l.key, l.star, l.bestScore);
				}
				s.Append("\n");
			}
		}
		AdController ads = Grid.Instance.AdController;
		if (ads != null) {
			s.Append("plays before ad: " + ads.PlaysBeforeAd + "\n");
		}
		return s.ToString().TrimEnd();
	}
}
