/*
 * Drives AlienFX lights with short colored flashes for game events. Init creates the controller
 * and, only when initialization succeeds and at least one device is found, marks the system
 * initialized and attaches this component to the GameState object, whose Update fades the active
 * flash each frame. NotifyGameEvent maps an event to a color, light positions, and hold and fade
 * times, and AddEventInstance makes that the single active flash, replacing any earlier one. Until
 * Init has succeeded, NotifyGameEvent and Shutdown do nothing.
 */
using UnityEngine;
using AlienFXManagedWrapper;

public class AlienFXInterface : MonoBehaviour
{
	private static bool initialized = false;
	private ILightFXController lightFX;
	private static AlienFXInterface instance;
	
	/// <summary>
	/// Describes one flash: full brightness for holdTime, then a linear fade over blendOutTime,
	/// with timeLeft counting down through both.
	/// </summary>
	private class EventInstance
	{
		public float holdTime;
		public float blendOutTime;
		public float timeLeft;
		public LFX_ColorStruct color;
		public LFX_Position position;
		public int initialBrightness;
	};

	private EventInstance activeEventInstance = null;

	public static void Init()
	{
		InitLightFX();
	}

	private void Update()
	{
		UpdateActiveInstance();
	}

	private static void InitLightFX()
	{
		LightFXController lightFX = new LightFXController();
		LFX_Result result = lightFX.LFX_Initialize();
		if (result != LFX_Result.LFX_Success)
		{
			Debug.Log("Error initializing AlienFX: " + result);
			return;
		}
		
		uint numDevices = 0;
		lightFX.LFX_GetNumDevices(ref numDevices);
		// With no devices, initialized stays false, so every event call returns early.
		if (numDevices == 0)
		{
			return;
		}
		Debug.Log("AlienFX initialized successfully. Devices: " + numDevices);

		initialized = true;
		lightFX.LFX_Reset();
		lightFX.LFX_Update();

		// Adding the component is what gets UpdateActiveInstance called every frame.
		instance = GameState.Instance().gameObject.AddComponent<AlienFXInterface>();
		instance.lightFX = lightFX;
	}

	private static LFX_ColorStruct colorClear;
	private static LFX_ColorStruct colorRed = new LFX_ColorStruct() { red = 255, brightness = 255 };
	private static LFX_ColorStruct colorGreen = new LFX_ColorStruct() { green = 255, brightness = 255 };
    private static LFX_ColorStruct colorYellow = new LFX_ColorStruct() { red = 255, green = 255, brightness = 255 };
    private static LFX_ColorStruct colorViolet = new LFX_ColorStruct() { red = 176, green = 114, blue = 224, brightness = 255 };
    private static LFX_ColorStruct colorTriBlue = new LFX_ColorStruct() { red = 147, green = 224, blue = 233, brightness = 255 };

	private static void AddEventInstance( EventInstance eventInst )
	{
		// Only one flash is active at a time. A new one clears the lights and replaces the old one
		// rather than queuing behind it.
		if (instance.activeEventInstance != null)
		{
			instance.lightFX.LFX_Reset();
		}
		eventInst.timeLeft = eventInst.holdTime + eventInst.blendOutTime;
		// Saved so the fade scales from the original brightness instead of compounding on the
		// already dimmed value.
		eventInst.initialBrightness = eventInst.color.brightness;
		instance.activeEventInstance = eventInst;
	}

	public void UpdateActiveInstance()
	{
		EventInstance evInst = activeEventInstance;
		if (evInst == null)
		{
			return;
		}
		evInst.timeLeft = Mathf.Max(0, evInst.timeLeft - Time.deltaTime);

		float targetBrightnessPct = 0;

		// With hold 2 and fade 2 and 1 second left, this gives 0.5, so brightness 255 becomes 127.
		// A zero fade time leaves brightness at 0 once the hold ends.
		if (evInst.timeLeft > evInst.blendOutTime)
		{
			targetBrightnessPct = 1.0f;
		}
		else if (evInst.blendOutTime > 0)
		{
			targetBrightnessPct = evInst.timeLeft / evInst.blendOutTime;
		}
		activeEventInstance.color.brightness = (byte)(targetBrightnessPct * evInst.initialBrightness);

		if (evInst.timeLeft <= 0)
		{
			// When time runs out, the lights are reset and the slot is freed for the next event.
			lightFX.LFX_Reset();
			activeEventInstance = null;
		}
		else
		{
			lightFX.LFX_Light(evInst.position, LightStructToUint(evInst.color));
		}
		lightFX.LFX_Update();
	}

	public enum GameEventType
	{
		Crashed,
		Bump_Left,
		Bump_Right,
		Boost,
		JumpPowerup,
		TriPowerup,
		ShieldPowerup
	};

	public static void NotifyGameEvent( GameEventType eventType )
	{
		if (!initialized)
		{
			return;
		}

		switch (eventType)
		{
		case GameEventType.Crashed:
			AddEventInstance( new EventInstance() { color = colorRed, holdTime = 2.0f, position = LFX_Position.LFX_POSITION_ALL, blendOutTime = 2} );
			break;
		case GameEventType.Bump_Left:
			AddEventInstance( new EventInstance() { color = colorRed, holdTime = 0.5f, position = LFX_Position.LFX_POSITION_ALL, blendOutTime = 1 } );
			break;
		case GameEventType.Bump_Right:
			AddEventInstance( new EventInstance() { color = colorRed, holdTime = 0.5f, position = LFX_Position.LFX_POSITION_ALL, blendOutTime = 1 } );
			break;
		case GameEventType.Boost:
			AddEventInstance( new EventInstance() { color = colorYellow, holdTime = 1.0f, position = (LFX_Position.LFX_POSITION_INDEX_8 | LFX_Position.LFX_POSITION_INDEX_6 | LFX_Position.LFX_POSITION_INDEX_2 | LFX_Position.LFX_POSITION_INDEX_4 | LFX_Position.LFX_POSITION_INDEX_1 | LFX_Position.LFX_POSITION_INDEX_7 | LFX_Position.LFX_POSITION_INDEX_3 | LFX_Position.LFX_POSITION_INDEX_5 | LFX_Position.LFX_POSITION_INDEX_0), blendOutTime = 2 } );
			break;
		case GameEventType.JumpPowerup:
			AddEventInstance( new EventInstance() { color = colorGreen, holdTime = 1.0f, position = (LFX_Position.LFX_POSITION_INDEX_8 | LFX_Position.LFX_POSITION_INDEX_6 | LFX_Position.LFX_POSITION_INDEX_2 | LFX_Position.LFX_POSITION_INDEX_4 | LFX_Position.LFX_POSITION_INDEX_1 | LFX_Position.LFX_POSITION_INDEX_7 | LFX_Position.LFX_POSITION_INDEX_3 | LFX_Position.LFX_POSITION_INDEX_5 | LFX_Position.LFX_POSITION_INDEX_0), blendOutTime = 2 } );
			break;
		case GameEventType.TriPowerup:
			// A hold time of zero makes this flash start fading at once, over 1 second.
			AddEventInstance( new EventInstance() { color = colorTriBlue, holdTime = 0, position = (LFX_Position.LFX_POSITION_INDEX_8| LFX_Position.LFX_POSITION_INDEX_6 | LFX_Position.LFX_POSITION_INDEX_2 | LFX_Position.LFX_POSITION_INDEX_4 | LFX_Position.LFX_POSITION_INDEX_1 | LFX_Position.LFX_POSITION_INDEX_7 | LFX_Position.LFX_POSITION_INDEX_3 | LFX_Position.LFX_POSITION_INDEX_5 | LFX_Position.LFX_POSITION_INDEX_0), blendOutTime = 1 } );
			break;
		case GameEventType.ShieldPowerup:
			AddEventInstance( new EventInstance() { color = colorViolet, holdTime = 1.0f, position = (LFX_Position.LFX_POSITION_INDEX_8 | LFX_Position.LFX_POSITION_INDEX_6 | LFX_Position.LFX_POSITION_INDEX_2 | LFX_Position.LFX_POSITION_INDEX_4 | LFX_Position.LFX_POSITION_INDEX_1 | LFX_Position.LFX_POSITION_INDEX_7 | LFX_Position.LFX_POSITION_INDEX_3 | LFX_Position.LFX_POSITION_INDEX_5 | LFX_Position.LFX_POSITION_INDEX_0), blendOutTime = 2 } );
			break;
		default:
			break;
		}
	}

	private static uint LightStructToUint( LFX_ColorStruct input )
	{
		// Packs brightness, red, green and blue from the top byte down, so colorRed becomes
		// 0xFFFF0000.
		uint result = (uint)input.brightness << 24;
		result |= (uint)input.red << 16;
		result |= (uint)input.green << 8;
		result |= (uint)input.blue << 0;
		return result;
	}

	public static void Shutdown()
	{
		if (initialized)
		{
			instance.lightFX.LFX_Reset();
			instance.lightFX.LFX_Release();
		}
	}
}
