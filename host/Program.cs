using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Does the Unity player's part: builds the scene, runs frames at a fixed step and feeds the game
/// the input lines read from standard input or a script file.
/// </summary>
public class Program
{
	public const float FRAME_TIME = 1f / 30f;
	const float SETTLE_TIME = 1f;
	const float LOAD_TIMEOUT = 60f;

	public static int Main(string[] args)
	{
		bool autoTest = false;
		TextReader input = Console.In;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--autotest")
				autoTest = true;
			else if (args[i] == "--script" && i + 1 < args.Length)
				input = new StreamReader(args[++i]);
			else
			{
				Console.Error.WriteLine("usage: Host [--autotest] [--script FILE]");
				return 2;
			}
		}

		Start(autoTest);
		Console.WriteLine("> " + Describe());

		string line;
		while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#"))
				continue;
			if (!Command(line))
				break;
		}
		Engine.Quit();
		return 0;
	}

	/// <summary>Builds the main scene and runs frames until the game's load sequence is done.</summary>
	public static void Start(bool autoTest)
	{
		Engine.Reset();
		GameState.loadSequenceDone = false;
		Engine.SceneBuilder = SceneBuilder.Build;
		SceneBuilder.Build(SceneBuilder.MAIN_SCENE);
		GameState.Instance().mAutoTest = autoTest;
		Run(LOAD_TIMEOUT, () => GameState.loadSequenceDone);
	}

	/// <summary>Runs frames for the given game time, or until done says so.</summary>
	public static void Run(float seconds, Func<bool> done = null)
	{
		for (float t = 0; t < seconds && !Engine.QuitRequested; t += FRAME_TIME)
		{
			if (done != null && done())
				return;
			Engine.Step(FRAME_TIME);
		}
	}

	/// <summary>Carries out one input line and runs the frames that follow it; false on quit.</summary>
	public static bool Command(string line)
	{
		int space = line.IndexOf(' ');
		string verb = space < 0 ? line : line.Substring(0, space);
		string arg = space < 0 ? "" : line.Substring(space + 1).Trim();
		switch (verb)
		{
		case "quit":
			return false;
		case "wait":
			Run(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture));
			break;
		case "key":
			Input.SetKey(ParseKey(arg), true);
			Engine.Step(FRAME_TIME);
			Input.SetKey(ParseKey(arg), false);
			break;
		case "hold":
			Input.SetKey(ParseKey(arg), true);
			break;
		case "release":
			Input.SetKey(ParseKey(arg), false);
			break;
		case "click":
			Click(arg);
			break;
		case "type":
			Type(arg);
			break;
		case "mouse":
			string[] xy = arg.Split(' ');
			Input.SetMousePosition(new Vector3(float.Parse(xy[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(xy[1], System.Globalization.CultureInfo.InvariantCulture), 0f));
			break;
		case "screen":
			break;
		default:
			Console.WriteLine("> unknown command: " + line);
			return true;
		}
		if (verb != "wait" && verb != "screen")
			Run(SETTLE_TIME);
		Console.WriteLine("> " + Describe());
		return true;
	}

	static KeyCode ParseKey(string name)
	{
		return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
	}

	/// <summary>
	/// Clicks a handler the scene's button would be wired to (Screen.Method), a widget by its object
	/// name or by the text of its label, or else an IMGUI button by its text.
	/// </summary>
	static void Click(string target)
	{
		int dot = target.IndexOf('.');
		if (dot > 0 && target.IndexOf(' ') < 0)
		{
			System.Type type = typeof(GameState).Assembly.GetType(target.Substring(0, dot));
			if (type != null)
			{
				Object receiver = Object.FindObjectOfType(type);
				MethodInfo method = type.GetMethod(target.Substring(dot + 1), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
				if (receiver && method != null)
				{
					// A handler that throws is logged, as a widget's click is, and the run goes on.
					try
					{
						method.Invoke(receiver, method.GetParameters().Length == 1 ? new object[] { ((Component)receiver).gameObject } : null);
					}
					catch (TargetInvocationException e)
					{
						Debug.LogException(e.InnerException ?? e);
					}
					return;
				}
			}
		}

		GameObject widget = FindWidget(target);
		if (widget)
		{
			// The mouse's press selects the widget, as NGUI's does, so that keys then reach it.
			UICamera.selectedObject = widget;
			UICamera.Notify(widget, "OnClick", null);
		}
		else
			GUI.Click(target);
	}

	/// <summary>
	/// The widget named so, or the one whose label reads so; of several, the one on the topmost screen,
	/// which takes the click.
	/// </summary>
	static GameObject FindWidget(string target)
	{
		List<GameObject> found = new List<GameObject>();
		GameObject named = GameObject.Find(target);
		if (named)
			found.Add(named);
		foreach (Transform t in Object.FindObjectsOfType<Transform>())
		{
			if (t.name == target)
				found.Add(t.gameObject);
		}
		foreach (UILabel label in Object.FindObjectsOfType<UILabel>())
		{
			if (label.text != target)
				continue;
			// The label's button is the nearest object up the tree that handles the click.
			Transform button = label.transform;
			while (button.parent && !(button.GetComponent<UIEventListener>() || button.GetComponent<UIButton>() || button.GetComponent<Collider>()))
				button = button.parent;
			found.Add(button.GetComponent<UIEventListener>() || button.GetComponent<UIButton>() || button.GetComponent<Collider>() ? button.gameObject : label.gameObject);
		}
		NGUIScreen_Base top = NGUIManager.TopMostScreen();
		GameObject onTop = top ? found.Find(o => o.transform.IsChildOf(top.transform)) : null;
		return onTop ?? (found.Count > 0 ? found[0] : null);
	}

	static void Type(string text)
	{
		if (GUI.hasFocus)
		{
			GUI.Type(text);
			return;
		}
		GameObject selected = UICamera.selectedObject;
		UIInput field = selected ? selected.GetComponent<UIInput>() : null;
		if (!field)
			field = Object.FindObjectOfType<UIInput>();
		if (field)
			field.value = text;
	}

	/// <summary>The active screen and the texts of its menu items, as a user would see them.</summary>
	public static string Describe()
	{
		NGUIManager gui = NGUIManager.Instance();
		List<string> items = new List<string>();
		string screen = "";
		foreach (NGUIScreen_Base s in Object.FindObjectsOfType<NGUIScreen_Base>())
		{
			screen += (screen.Length > 0 ? ", " : "") + s.GetType().Name;
			// A screen that lies in another, such as the objectives in the game-over screen, lists its own labels.
			foreach (UILabel label in s.GetComponentsInChildren<UILabel>())
			{
				if (!string.IsNullOrEmpty(label.text) && label.GetComponentInParent<NGUIScreen_Base>() == s)
					items.Add(label.text);
			}
			foreach (UISlider slider in s.GetComponentsInChildren<UISlider>())
				items.Add(slider.name + " " + slider.value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture));
		}
		// Overlays beside the screens, such as a hint.
		foreach (UILabel label in Object.FindObjectsOfType<UILabel>())
		{
			if (!string.IsNullOrEmpty(label.text) && !label.GetComponentInParent<NGUIScreen_Base>())
				items.Add(label.text);
		}
		// The texts that the world shows in the sky during a round: the world's name, the region reached.
		GameState game = GameState.Instance();
		List<string> sky = new List<string>();
		foreach (TextMesh text in Object.FindObjectsOfType<TextMesh>())
		{
			if (!string.IsNullOrEmpty(text.text) && game.mCurrentState == CurrentGameState.GS_Playing)
				sky.Add(text.text);
		}
		// The ship that the Ship screen or the buy dialog shows, with its trail.
		List<string> preview = new List<string>();
		foreach (Player ship in Object.FindObjectsOfType<Player>())
		{
			if (ship != game.mPlayer && ship.GetComponentInParent<NGUIScreen_Base>())
				preview.Add(ship.shipName + ", " + ship.GetComponentInChildren<TrailData>().name.Replace("(Clone)", ""));
		}
		// The ship's light level (1 in the sun, lower in a shadow or after sunset) and its height, the music that plays, and
		// the objects that the world's events are moving, with their height.
		bool racing = game.mCurrentState == CurrentGameState.GS_Playing && game.mPlayer;
		AudioSource music = game.mMusicGenerator ? game.mMusicGenerator.GetComponent<AudioSource>() : null;
		List<string> moving = new List<string>();
		foreach (SpawnObjectScriptBase spawned in Object.FindObjectsOfType<SpawnObjectScriptBase>())
		{
			if (racing && spawned.moveInstanceParms != null && (spawned.moveInstanceParms.moving || spawned.moveInstanceParms.rotating))
				moving.Add(spawned.name + " height " + Mathf.Round(spawned.transform.position.y));
		}
		// The day's collectible that the AI ship tows and the nearest pickups ahead, as seen from the ship: how far ahead
		// and to the left (+z).
		string towed = "";
		List<KeyValuePair<float, string>> ahead = new List<KeyValuePair<float, string>>();
		foreach (Powerup pickup in Object.FindObjectsOfType<Powerup>())
		{
			Vector3 offset = racing ? pickup.transform.position - game.mPlayer.transform.position : Vector3.zero;
			string seen = Mathf.Round(offset.x) + " ahead, " + Mathf.Round(offset.z) + " left";
			if (pickup.mType >= Powerup.PowerupType.PT_DailyCollectible1 && pickup.mType <= Powerup.PowerupType.PT_DailyCollectible3)
				towed = racing ? "; collectible " + seen : "";
			else if (offset.x > 0f)
				ahead.Add(new KeyValuePair<float, string>(offset.magnitude, pickup.mType + " " + seen));
		}
		ahead.Sort((a, b) => a.Key.CompareTo(b.Key));
		List<string> nearest = new List<string>();
		foreach (KeyValuePair<float, string> pickup in ahead)
		{
			// The nearest three of each kind.
			string kind = pickup.Value.Substring(0, pickup.Value.IndexOf(' ') + 1);
			if (nearest.FindAll(n => n.StartsWith(kind)).Count < 3)
				nearest.Add(pickup.Value);
		}
		if (nearest.Count > 0)
			towed += "; pickups: " + string.Join(" | ", nearest);
		return "state " + game.mCurrentState + (game.Paused() ? " (paused)" : "") + "; screens: " + screen + " [" + string.Join(" | ", items) + "]"
			+ (sky.Count > 0 ? "; sky: [" + string.Join(" | ", sky) + "]" : "") + (preview.Count > 0 ? "; ship: " + string.Join(" | ", preview) : "") + (racing ? "; light " + game.mPlayer.CurrentLightLevel + ", height " + Mathf.Round(game.mPlayer.transform.position.y) : "")
			+ (racing && music && music.isPlaying ? "; music: " + music.clip.name : "") + (moving.Count > 0 ? "; moving: " + string.Join(" | ", moving) : "") + towed
			+ (GUI.texts.Length > 0 ? "; editor: [" + string.Join(" | ", GUI.texts) + "]" : "");
	}
}
