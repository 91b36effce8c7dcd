/*
 * Sets up and reads player input through the cInput library, pairing a keyboard key with a
 * controller binding for each named action. InitializeInput runs first: it enables generic
 * joysticks, builds default bindings through InitDefaultInputs and records the joystick list.
 * After that, TestHotPlug compares the list on each call and prompts through TestForNewController
 * when the count changes. A controller profile comes from the saved preference or the attached
 * joystick's name and is held in the static currentProfile. It drives both the joystick bindings
 * and the button labels that UpdateUIControllerStrings pushes into UI text. GetAxis computes each
 * axis once per frame and can add an alternate axis into Horiz and Vert.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RTSInput : MonoBehaviour
{
    /// <summary>
    /// Names of extra cInput axes that GetAxis adds into "Horiz" and "Vert" when they are set; null
    /// means no alternate axis.
    /// </summary>
    public static string altHorizAxis = null;
    public static string altVertAxis = null;

    /// <summary>
    /// Placeholder tokens in UI text that UpdateUIControllerStrings replaces with the bound key's
    /// name or the profile's button image.
    /// </summary>
    public const string BTN_MENUBACK_STRING = "[BTN_MENUBACK]";
    public const string BTN_MENUACTION_STRING = "[BTN_MENUACTION]";
    public const string BTN_ACTION_STRING = "[BTN_ACTION]";
    public const string BTN_MENUPAGELEFT_STRING = "[BTN_MENUPAGELEFT]";
    public const string BTN_MENUPAGERIGHT_STRING = "[BTN_MENUPAGERIGHT]";

    static int axisCacheLastFrame;

    struct AxisCacheValue { public float val; public int cacheFrame; };
    /// <summary>
    /// Per-frame memo of GetAxis results, keyed by axis name; an entry is only reused when its
    /// cacheFrame equals the current Time.frameCount.
    /// </summary>
    static Dictionary<string, AxisCacheValue> axisCache = new Dictionary<string, AxisCacheValue>();

    #region New Default Mapping Code

    static string JoyBtn(int joystickIdx, int btn)
    {
        return "JoystickButton" + btn;
    }

    /// <summary>
    /// Builds a Unity joystick axis name; index 2, axis 3, positive gives "Joy2 Axis 3+", and index
    /// 0, axis 3, negative gives "Joy Axis 3-", meaning any joystick.
    /// </summary>
    static string JoyAxis(int joystickIdx, int axisNum, bool positiveAxis)
    {
        if (joystickIdx > 0)
            if (positiveAxis)
                return "Joy" + joystickIdx + " Axis " + axisNum + "+";
            else
                return "Joy" + joystickIdx + " Axis " + axisNum + "-";
        else
            if (positiveAxis)
            return "Joy Axis " + axisNum + "+";
        else
            return "Joy Axis " + axisNum + "-";
    }

    /// <summary>
    /// Rebuilds every action binding: the keyboard side uses fixed defaults, and the joystick side
    /// comes from the profile's default map or stays "None" when no profile is found.
    /// </summary>
    public static void InitDefaultInputs(bool forceDetectJoystickProfile = false)
    {
        if (Platform.IsInitialized())
            Platform.GetActiveControllerIndex();

        string leftBind = "None";
        string rightBind = "None";
        string upBind = "None";
        string downBind = "None";
        string menuaction = "None";
        string gobackmenu = "None";
        string savedControllerProfile = "None";
        string pauseBind = "None";
        string menuPageLeft = "None";
        string menuPageRight = "None";
        string cameraToggle = "None";
        string VRCamReset = "None";

        ControllerProfile profile = null;

        // Writing "None" here also clears the saved preference, so the read below returns "None"
        // and the newly detected profile gets saved.
        if (forceDetectJoystickProfile)
        {
            //reset the current profile, and detect again
            SetControllerProfile("None", false);
        }

        string attachedControllerName = ControllerProfiles.GetPlayerJoystickName();
        
        string[] joysticks = Input.GetJoystickNames();

        Debug.Log("Connected Joysticks: " + joysticks.Length);
        for (int i = 0; i < joysticks.Length; i++)
        {
            Debug.Log(joysticks[i]);
        }
        

        savedControllerProfile = PlayerPrefs.GetString("savedControllerProfile", "None");

        // A saved profile wins unless detection is forced; otherwise the profile is looked up from
        // the attached joystick's name.
        if (savedControllerProfile != "None" && !forceDetectJoystickProfile)
        {
            profile = ControllerProfiles.GetProfileByID(savedControllerProfile);
        }
        else if (attachedControllerName != "None")
        {
            profile = ControllerProfiles.GetProfileForJoystick(attachedControllerName);
            if (profile != null)
                Debug.Log("Setting controller profile: " + profile.HumanReadableName + " for connected joystick: " + attachedControllerName);
        }

        if (profile != null)
        {
            if (savedControllerProfile == "None")
            {
                PlayerPrefs.SetString("savedControllerProfile", profile.ID);
            }
            // changeKeysNow is false because bindings are set below, and
            // SetDefaultMappingForProfile could call ResetAllInputs, which runs this method again.
            SetControllerProfile(profile.ID, false);
            // The map must contain every key read below, or the indexer throws
            // KeyNotFoundException.
            Dictionary<string, string> map = ControllerProfiles.GetDefaultMappingForProfile(profile);
            menuaction = map["Action"];
            gobackmenu = map["MenuBack"];
            pauseBind = map["Pause"];
            leftBind = map["Left"];
            rightBind = map["Right"];
            upBind = map["Up"];
            downBind = map["Down"];
            menuPageLeft = map["MenuPageLeft"];
            menuPageRight = map["MenuPageRight"];
            cameraToggle = map["CameraToggle"];
            VRCamReset = map["VRCamReset"];

        }
        else
        {
            if (attachedControllerName != "None")
                Debug.Log("No profile found for joystick: " + attachedControllerName);
        }

        //KEYBOARD
        string kl;
        string kr;
        string ku;
        string kd;

        kl = "LeftArrow";
        kr = "RightArrow";
        ku = "UpArrow";
        kd = "DownArrow";

        cInput.SetKey("Left", kl, leftBind);
        cInput.SetKey("Right", kr, rightBind);
        cInput.SetKey("Up", ku, upBind);
        cInput.SetKey("Down", kd, downBind);

        cInput.SetAxis("Horiz", "Left", "Right");
        cInput.SetAxis("Vert", "Down", "Up");

        cInput.SetKey("MouseUp", "Mouse Wheel Up");
        cInput.SetKey("MouseDown", "Mouse Wheel Down");
        cInput.SetAxis("MouseZoom", "MouseDown", "MouseUp");

        // Action and MenuAction share the same controller binding but use different keyboard keys.
        cInput.SetKey("Action", "Space", menuaction);
        cInput.SetKey("MenuAction", "Return", menuaction);
        // MenuBack and Pause get no keyboard key, only the profile's controller binding.
        cInput.SetKey("MenuBack", "None", gobackmenu);
        cInput.SetKey("Pause", "None", pauseBind);
        
        cInput.SetKey("Screenshot", "Slash");

        cInput.SetKey("MenuPageLeft", "LeftBracket", menuPageLeft);
        cInput.SetKey("MenuPageRight", "RightBracket", menuPageRight);
        cInput.SetKey("CameraToggle", "C", cameraToggle);
        cInput.SetKey("VRCamReset", "R", VRCamReset);
        
    }

    public static void InitializeInput()
    {
        Debug.Log("InitializeInput");

        // Records the joystick list that TestHotPlug compares against, so TestHotPlug must not run
        // before this method.
        joysticks = Input.GetJoystickNames();

        cInput.useGenericJoysticks = true;
        cInput.allowDuplicates = true;

        InitDefaultInputs();

        // Slot 1 is the keyboard key; if it is Escape, it is cleared and the slot 2 controller
        // binding is kept.
        if (cInput.GetText("MenuBack", 1) == "Escape")
        {
            Debug.Log("Removing up 'escape' key binding for MenuBack...");

            string curJoystick = cInput.GetText("MenuBack", 2);
            cInput.ChangeKey("MenuBack", "None", curJoystick);
        }

        if (cInput.GetText("Pause", 1) == "Escape")
        {
            Debug.Log("Removing 'escape' key binding for pause...");

            string curJoystick = cInput.GetText("Pause", 2);
            cInput.ChangeKey("Pause", "None", curJoystick);
        }

        //restrict mouse binding of actions;
        ControllerProfiles.RestrictToGenericJoystickButtons();
    }

    /// <summary>
    /// Pauses gameplay and offers the controller menu when the connected joystick's name differs
    /// from the stored one, isn't "None" and no dialog is open.
    /// </summary>
    public static void TestForNewController()
    {
        Debug.Log("Connected controller changed, configuring input...");

        //this is the current connected joystick
        string connectedControllerName = ControllerProfiles.GetPlayerJoystickName();

        //test if we've seen this controller before
        string savedController = PlayerPrefs.GetString("controllerProfile", "None");

        if (!String.Equals(connectedControllerName, savedController) && !String.Equals(connectedControllerName, "None") && !NGUIManager.Instance().DialogIsActive())
        {
            if (GameState.Instance().mCurrentState == CurrentGameState.GS_Playing)
                GameState.Instance().SetPaused(true);

     
            // The stored name is only written when nothing was stored yet.
            if (savedController == "None")
            {
                PlayerPrefs.SetString("controllerProfile", ControllerProfiles.GetPlayerJoystickName());
            }
         
            ControllerProfile profile = ControllerProfiles.GetProfileForJoystick(connectedControllerName);

            string profileName = profile != null ? profile.ID : "Unknown Profile";

            // GotoControllerMenu is passed as the dialog's callback, which resets inputs and opens
            // the options screen.
            NGUIManager.Instance().Dialog("New Controller Found!", 
                "A new controller has been detected:\n" + connectedControllerName + "\n Profile: " + profileName + "\n Configure controller?", 
                DialogType.YES_NO 
                , new GenericDialogMessage(GotoControllerMenu), null, null, 0);

        }
    }

    /// <summary>
    /// With no profile, labels show key names as text; with a profile, labels show the profile's
    /// images for each action's controller binding. ProcessStringReplacements then applies them.
    /// </summary>
    public static void UpdateUIControllerStrings()
    {
        ControllerProfile currentProfile = CurrentProfile();

        if (currentProfile == null)
        {
            StringManager.SetReplacement(BTN_MENUBACK_STRING, GetStringReplacementForUICode("MenuBack"));
            StringManager.SetReplacement(BTN_MENUACTION_STRING, GetStringReplacementForUICode("MenuAction"));
            StringManager.SetReplacement(BTN_ACTION_STRING, GetStringReplacementForUICode("Action"));
            StringManager.SetReplacement(BTN_MENUPAGELEFT_STRING, GetStringReplacementForUICode("MenuPageLeft"));
            StringManager.SetReplacement(BTN_MENUPAGERIGHT_STRING, GetStringReplacementForUICode("MenuPageRight"));
        }
        else {
            StringManager.SetReplacement(BTN_ACTION_STRING, ControllerProfiles.GetUIImageForProfile(currentProfile, cInput.GetText("Action", 2) , true));
            StringManager.SetReplacement(BTN_MENUBACK_STRING, ControllerProfiles.GetUIImageForProfile(currentProfile, cInput.GetText("MenuBack", 2), true));
            StringManager.SetReplacement(BTN_MENUACTION_STRING, ControllerProfiles.GetUIImageForProfile(currentProfile, cInput.GetText("MenuAction", 2), true));
            StringManager.SetReplacement(BTN_MENUPAGELEFT_STRING, ControllerProfiles.GetUIImageForProfile(currentProfile, cInput.GetText("MenuPageLeft", 2), true));
            StringManager.SetReplacement(BTN_MENUPAGERIGHT_STRING, ControllerProfiles.GetUIImageForProfile(currentProfile, cInput.GetText("MenuPageRight", 2), true));
        }

        StringManager.ProcessStringReplacements();
    }

    /// <summary>
    /// Prefers the keyboard slot: Action bound to "Space" and "JoystickButton0" yields "Space";
    /// "None" and "JoystickButton1" yields "JoystickButton1"; two empty or "None" slots yield
    /// "UNBOUND".
    /// </summary>
    static string GetAnyKeyBinding(string actionName) {
        string keyName = cInput.GetText(actionName, 1);
        string joyName = cInput.GetText(actionName, 2);
        if (keyName != "" && keyName != "None")
            return keyName;
        else if (joyName != "" && joyName != "None")
            return joyName;
        else
            return "UNBOUND";
    }

    /// <summary>
    /// Without a profile, MenuBack always shows "[ESC]"; otherwise the binding is wrapped in NGUI
    /// white colour markup, so "Space" becomes "[c][FFFFFF][Space][-][/c]".
    /// </summary>
    static string GetStringReplacementForUICode(string actionName) {
        if (currentProfile == null) {
            if (actionName == "MenuBack")
                return "[ESC]";
        }
        return "[c][FFFFFF][" + GetAnyKeyBinding(actionName) + "][-][/c]";
    }

    /// <summary>
    /// Keeps each action's current keyboard key and replaces only the controller side. The map
    /// needs all thirteen actions, including Screenshot, or the indexer throws.
    /// </summary>
    static void ChangeKeys(Dictionary<string, string> mappings)
    {
        cInput.ChangeKey("Left", cInput.GetText("Left", 1), mappings["Left"]);
        cInput.ChangeKey("Right", cInput.GetText("Right", 1), mappings["Right"]);
        cInput.ChangeKey("Up", cInput.GetText("Up", 1), mappings["Up"]);
        cInput.ChangeKey("Down", cInput.GetText("Down", 1), mappings["Down"]);
        cInput.ChangeKey("MenuAction", cInput.GetText("MenuAction", 1), mappings["MenuAction"]);
        cInput.ChangeKey("MenuBack", cInput.GetText("MenuBack", 1), mappings["MenuBack"]);
        cInput.ChangeKey("Action", cInput.GetText("Action", 1), mappings["Action"]);
        cInput.ChangeKey("Pause", cInput.GetText("Pause", 1), mappings["Pause"]);
        cInput.ChangeKey("Screenshot", cInput.GetText("Screenshot", 1), mappings["Screenshot"]);
        cInput.ChangeKey("MenuPageLeft", cInput.GetText("MenuPageLeft", 1), mappings["MenuPageLeft"]);
        cInput.ChangeKey("MenuPageRight", cInput.GetText("MenuPageRight", 1), mappings["MenuPageRight"]);
        cInput.ChangeKey("CameraToggle", cInput.GetText("CameraToggle", 1), mappings["CameraToggle"]);
        cInput.ChangeKey("VRCamReset", cInput.GetText("VRCamReset", 1), mappings["VRCamReset"]);

    }

    /// <summary>
    /// An unknown joystick leaves the bindings unchanged, but the UI labels are still refreshed.
    /// </summary>
    public static void SetDefaultMappingForController(string joystickName)
    {
        ControllerProfile profile = ControllerProfiles.GetProfileForJoystick(joystickName);

        if (profile != null)
            ChangeKeys(profile.DefaultMapping);

        UpdateUIControllerStrings();
    }

    public static void SetDefaultMappingForProfile(string profileName)
    {
        ControllerProfile profile = ControllerProfiles.GetProfileByID(profileName);

        if (profile != null)
        {
            Debug.Log("Set default map: " + profile.HumanReadableName);
            ChangeKeys(profile.DefaultMapping);
        }
        else {
            Debug.Log("RESET ALL INPUTS");
            // An unknown profile ID falls back to a full reset with fresh joystick detection.
            ResetAllInputs(true);
        }

        UpdateUIControllerStrings();


    }

    /// <summary>
    /// cInput bindings are cleared first, so InitDefaultInputs starts from an empty set.
    /// </summary>
    public static void ResetAllInputs(bool forceDetectControllerProfile = true)
    {
        cInput.ResetInputs();
        InitDefaultInputs(forceDetectControllerProfile);        
    }

    static void GotoControllerMenu()
    {
        ResetAllInputs(true);
        NGUIManager.Instance().screen_Options.EnableScreen();

        // Selects "btn_1" under the first child of the input button list so the controller has a
        // focused button.
        NGUIManager.SetSelectedObject(NGUIManager.Instance().screen_Options.inputButtonList.transform.GetChild(0).Find("btn_1").gameObject);
    }

    public static float GetAxis(string axisName)
    {
        // UI-disabled input returns 0 before the cache is consulted, so no value is cached for
        // that frame.
        if (UICamera.disableInput)
            return 0.0f;

        int frame = Time.frameCount;

        if (axisCache.ContainsKey(axisName))
        {
            var value = axisCache[axisName];
            if (value.cacheFrame == frame) {
                return value.val;
            }
        }
        
        // Focused UI input yields 0 without caching, so a later call in the same frame may still
        // read the device.
        if (UICamera.inputHasFocus)
            return 0.0f;

        float val = cInput.GetAxisRaw(axisName);

        //if we're horizontal and we have an alternative axis
        if (axisName == "Horiz" && altHorizAxis != null)
        {
            //clamp result 
            val = Mathf.Clamp(val + cInput.GetAxisRaw(altHorizAxis), -1.0f, 1.0f);
        }

        //if we're vertical and we have an alternative axis
        if (axisName == "Vert" && altVertAxis != null)
        {
            //clamp result 
            val = Mathf.Clamp(val + cInput.GetAxisRaw(altVertAxis), -1.0f, 1.0f);
        }

        AxisCacheValue cacheVal = new AxisCacheValue() 
        {
            val=val,
            cacheFrame=frame
        };

        if (!axisCache.ContainsKey(axisName))
        {
            axisCache.Add(axisName, cacheVal);
        }
        else {
            axisCache[axisName] = cacheVal;
        }


        return val;
    }
    #endregion

    #region HOTPLUG
    static string[] joysticks;

    /// <summary>
    /// Only a change in the joystick count triggers the prompt; the list is refreshed on every
    /// call.
    /// </summary>
    public static void TestHotPlug() {

        string[] newSticks = Input.GetJoystickNames();
        if (joysticks.Length != newSticks.Length)
        {
            TestForNewController();
        }

        joysticks = newSticks;

    }
    #endregion

    #region APPI
    /// <summary>
    /// Null when no profile matched; UpdateUIControllerStrings and GetStringReplacementForUICode
    /// then fall back to text labels.
    /// </summary>
    static ControllerProfile currentProfile;

    public static string CurrentProfileHumanReadableName()
    {
        if (currentProfile != null)
            return currentProfile.HumanReadableName;
        else
            return "None";
    }

    public static string CurrentProfileID() {
        if (currentProfile != null)
            return currentProfile.ID;
        else
            return "None";
    }

    /// <summary>
    /// The ID is saved even when the lookup returns null. With changeKeysNow true,
    /// SetDefaultMappingForProfile also applies bindings and refreshes labels.
    /// </summary>
    public static void SetControllerProfile(string id, bool changeKeysNow = true)
    {
        currentProfile = ControllerProfiles.GetProfileByID(id);

        if (changeKeysNow)
            SetDefaultMappingForProfile(id);

        PlayerPrefs.SetString("savedControllerProfile", id);
    }

    public static ControllerProfile CurrentProfile()
    {
        return currentProfile;
    }
    #endregion
}
