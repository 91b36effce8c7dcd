/*
 * Maps connected joysticks to built-in controller profiles and turns input names into glyph markup
 * for on-screen prompts. The static constructor builds three profiles once, before any static
 * member is used, and every lookup then reads that fixed list. A caller typically takes the first
 * named joystick from GetPlayerJoystickName and matches it by keywords in GetProfileForJoystick.
 * It then passes that profile with a KeyCode or axis name to GetUIImageForProfile.
 * RestrictToGenericJoystickButtons forbids the per-joystick key codes in cInput, so only the
 * generic JoystickButton codes can be bound, and those are the codes the ButtonMappings tables are
 * keyed by.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ControllerProfiles {
    /// <summary>
    /// Sentinel for no joystick or no profile. It also fills slot 0 of the ID and name arrays and
    /// suppresses missing-mapping warnings.
    /// </summary>
    public const string None = "None";

    /// <summary>
    /// Returns the first non-empty name Unity reports, or None when the list is empty or every
    /// entry is blank. Empty entries are skipped, so a blank slot ahead of a named pad does not
    /// hide it.
    /// </summary>
    public static string GetPlayerJoystickName() {
        string playerJoystick = None;

        string[] joystickList = Input.GetJoystickNames();
        if (joystickList.Length > 0) {
            // Find the first joystick that has a name and just use that one.
            for(int i = 0 ; i < joystickList.Length ; i++) {
        
                if (!string.IsNullOrEmpty(joystickList[i])) {
                    playerJoystick = joystickList[i];
                    break;
                }

            }
        }

        return playerJoystick;
    }

    public static void RestrictToGenericJoystickButtons() {
        // There is some weird cross platform issue with returning JoystickButtons as the key codes.
        // The 'correct' return relies on Unity's mapping code '= X + 350' which isn't supported cross platform (or there's some additional mapping I'm not doing)
        // The suggestion is to simply restrict all KeyCodes relating to joysticks which are not 'JoystickButton', since JoystickButtons are the 
        // ones that get send back by default. Joystick1Button0, etc will never get sent back.

        KeyCode[] validKeycodes = (KeyCode[])System.Enum.GetValues(typeof(KeyCode));

        foreach( KeyCode code in validKeycodes) {
            string keycodeName = code.ToString();

            // Index 8 is the character right after "Joystick": 'B' in JoystickButton0 keeps that
            // code allowed, while '1' in Joystick1Button0 gets it forbidden.
            if( keycodeName.Contains("Joystick") == true &&
                keycodeName[8] != 'B') {
                cInput.ForbidKey(code);
            }

        }
 
    }

    /// <summary>
    /// Fixed list of profiles in construction order, assigned once by the static constructor. The
    /// order decides ties in GetProfileForJoystick and the order of the ID and name arrays.
    /// </summary>
    static readonly List<ControllerProfile> Profiles;

    /// <summary>
    /// Resolves a joystick name to its profile ID, falling back to None when no profile has any
    /// keyword match.
    /// </summary>
    public static string GetProfileIDForJoystick(string joystickName) {
        ControllerProfile profile = GetProfileForJoystick(joystickName);
        if( profile != null ) {
            return profile.ID;
        }
        else {
            return None;
        }
    }

    /// <summary>
    /// Linear search by exact, case-sensitive ID. Unknown IDs, including None, return null because
    /// no profile uses them.
    /// </summary>
    public static ControllerProfile GetProfileByID(string profileID) {
        foreach( ControllerProfile profile in Profiles ) {
            if( profile.ID == profileID ) {
                return profile;
            }
        }
        
        return null;
    }

    /// <summary>
    /// Scores each profile by how many of its keywords occur in the lower-cased joystick name and
    /// keeps the strictly highest, so on a tie the earlier profile wins and zero matches everywhere
    /// gives null. A null name throws at ToLower. Example: "Controller (XBOX 360 For Windows)"
    /// matches both wired keywords ("360" and the full name) for a score of 2, while the other two
    /// profiles score 0.
    /// </summary>
    public static ControllerProfile GetProfileForJoystick(string joystickName) {
        ControllerProfile profileToReturn = null;

        int highestKeysFound = 0;

        // Going to ignore case
        joystickName = joystickName.ToLower();
        foreach( ControllerProfile profile in Profiles ) {
            // Iterate over all possible profile keywords and count instances where the keyword shows up in the joystick name
            // Pick the profile with the highest keyword count
            int numKeysFound = 0;

            // Keywords are lower-cased too, so matching ignores case on both sides. A keyword
            // counts once however often it appears.
            for(int i = 0 ; i < profile.Keywords.Length ; i++ ) {
                if (joystickName.Contains( profile.Keywords[i].ToLower() ) == true) {
                    numKeysFound += 1;
                }
            }

            if( numKeysFound > highestKeysFound ) {
                highestKeysFound = numKeysFound;
                profileToReturn = profile;
            }
        }

        return profileToReturn;
    }

    /// <summary>
    /// Returns the profile's own dictionary, not a copy, mapping action names such as Left or Pause
    /// to input names; edits by the caller change the profile. A null profile throws.
    /// </summary>
    public static Dictionary<string, string> GetDefaultMappingForProfile(ControllerProfile profile) {
        return profile.DefaultMapping;
    }

    /// <summary>
    /// Looks up a glyph name for a KeyCode name or an axis name and wraps it in sprite markup. A
    /// null profile returns the input unchanged and unwrapped. An unmapped input keeps its own text
    /// but is still wrapped, with a warning unless warnIfMissing is false or the input is None.
    /// Example with the ds4 profile: "JoystickButton0" gives "[c][FFFFFF]ps_square[-][/c]".
    /// </summary>
    public static string GetUIImageForProfile(ControllerProfile profile, string input, bool warnIfMissing = true) {
        // Default return is nothing, just the original text - this should work for all generic devices, minus ability to remap.
        string uiString = input;
        if (profile == null) {
            return uiString;
        }

        // Find out if this is a keycode - does the input represent a button?
        if (Enum.IsDefined(typeof(KeyCode), input)) {
            KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), input);

            if ( profile.ButtonMappings.ContainsKey(key) ) {
                uiString = profile.ButtonMappings[key];
            }
            else {
                if (warnIfMissing && input != ControllerProfiles.None) {
                    Debug.LogWarning("Profile for " + profile.HumanReadableName + " does not contain a mapping for keycode " + key.ToString());
                }
            }
        }
        // Doesn't correspond to a keycode, differentiate between axis and key mapping
        else {
            if (profile.AxisMappings.ContainsKey(input)) {
                uiString = profile.AxisMappings[input];
            }
            else {
                if (warnIfMissing && input != ControllerProfiles.None) {
                    Debug.LogWarning("Profile for " + profile.HumanReadableName + " does not contain a mapping for axis " + input);
                }
            }
        }

        // BBCode sprite support for MyFonts.
        return "[c][FFFFFF]" + uiString + "[-][/c]";
    }

    /// <summary>
    /// Returns None at index 0 followed by each profile ID in list order, so with three profiles
    /// the array has four entries. Indices line up with GetAllProfileHumanReadableNames.
    /// </summary>
    public static string[] GetAllProfileIDs() {
        string[] toReturn = new string[Profiles.Count + 1];
        toReturn[0] = ControllerProfiles.None;

        int index = 1;
        foreach(ControllerProfile profile in Profiles) {
            toReturn[index] = profile.ID;
            index++;
        }

        return toReturn;
    }

    /// <summary>
    /// Same layout as GetAllProfileIDs, with None first, so a selected index picks the same profile
    /// in both arrays.
    /// </summary>
    public static string[] GetAllProfileHumanReadableNames() {
        string[] toReturn = new string[Profiles.Count + 1];
        toReturn[0] = ControllerProfiles.None;

        int index = 1;
        foreach(ControllerProfile profile in Profiles) {
            toReturn[index] = profile.HumanReadableName;
            index++;
        }

        return toReturn;
    }

    /// <summary>
    /// Builds every profile into a local list and publishes it to Profiles only at the end. Each
    /// profile has keywords for matching, button glyphs keyed by generic JoystickButton codes, axis
    /// glyphs keyed by "Joy Axis N" plus a sign, and default action bindings whose values are
    /// KeyCode or axis names that GetUIImageForProfile can resolve.
    /// </summary>
    static ControllerProfiles() {
        List<ControllerProfile> tempProfiles = new List<ControllerProfile>();

        // --------------------- Xbox 360, Windows 
        ControllerProfile xbox360wiredProfile = new ControllerProfile();
        xbox360wiredProfile.HumanReadableName = "XBOX 360 (Wired)";
        xbox360wiredProfile.ID = "360wired";
        // The second keyword is a full device name. A name containing it also contains "360",
        // which is how such a pad scores 2.
        xbox360wiredProfile.Keywords = new string[] { "360", "Controller (XBOX 360 For Windows)" };
        xbox360wiredProfile.ButtonMappings = new Dictionary<KeyCode, string>()
        {
            {KeyCode.JoystickButton0, "360_a"},
            {KeyCode.JoystickButton1, "360_b"},
            {KeyCode.JoystickButton2, "360_x"},
            {KeyCode.JoystickButton3, "360_y"},

            {KeyCode.JoystickButton4, "360_lb"},
            {KeyCode.JoystickButton5, "360_rb"},

            {KeyCode.JoystickButton6, "360_Back"},
            {KeyCode.JoystickButton7, "360_Alt_Start"},

            {KeyCode.JoystickButton8, "360_stick_l"},
            {KeyCode.JoystickButton9, "360_stick_r"}
        };
        // Both axes of one stick map to the same glyph with the direction sign kept, so axis 1 and
        // axis 2 of the left stick both show 360_stick_l.
        xbox360wiredProfile.AxisMappings = new Dictionary<string, string>()
        {
            {"Joy Axis 2-", "360_stick_l-"},
            {"Joy Axis 2+", "360_stick_l+"},
            {"Joy Axis 1-", "360_stick_l-"},
            {"Joy Axis 1+", "360_stick_l+"},

            {"Joy Axis 5-", "360_stick_r-"},
            {"Joy Axis 5+", "360_stick_r+"},
            {"Joy Axis 4-", "360_stick_r-"},
            {"Joy Axis 4+", "360_stick_r+"},

            {"Joy Axis 7+", "360_dpad_u"},
            {"Joy Axis 7-", "360_dpad_d"},
            {"Joy Axis 6-", "360_dpad_l"},
            {"Joy Axis 6+", "360_dpad_r"},

            {"Joy Axis 9+", "360_lt"},
            {"Joy Axis 10+", "360_rt"}
        };
        // MenuAction and Action share button 0; every other action has its own input.
        xbox360wiredProfile.DefaultMapping = new Dictionary<string, string>()
        {
            {"Left", "Joy Axis 1-"},
            {"Right", "Joy Axis 1+"}, 
            {"Up", "Joy Axis 2-"},
            {"Down", "Joy Axis 2+"},

            {"MenuAction", "JoystickButton0"},
            {"MenuBack", "JoystickButton1"},
            {"Action", "JoystickButton0"},
            {"Pause", "JoystickButton7"},
            {"CameraToggle", "JoystickButton2"},
            {"VRCamReset", "JoystickButton3"},
            {"Screenshot", "JoystickButton6"},
            {"MenuPageLeft", "JoystickButton4"},
            {"MenuPageRight", "JoystickButton5"}
        };
        tempProfiles.Add(xbox360wiredProfile);

        // --------------------- Xbox One wireless on Windows
        ControllerProfile xbox360wirelessProfile = new ControllerProfile();
        xbox360wirelessProfile.HumanReadableName = "XBOX One (Wireless)";
        xbox360wirelessProfile.ID = "360wireless";
        // Neither keyword contains "360", so a wired pad's name does not count toward this profile
        // unless it also contains "xbox one".
        xbox360wirelessProfile.Keywords = new string[] { "xbox one", "Controller (XBOX One For Windows)" };
        // Button numbers are the wired profile's, as are the 360_ glyphs; the d-pad comes as axes 6 and 7.
        xbox360wirelessProfile.ButtonMappings = new Dictionary<KeyCode, string>()
        {
            {KeyCode.JoystickButton0, "360_a"},
            {KeyCode.JoystickButton1, "360_b"},
            {KeyCode.JoystickButton2, "360_x"},
            {KeyCode.JoystickButton3, "360_y"},

            {KeyCode.JoystickButton4, "360_lb"},
            {KeyCode.JoystickButton5, "360_rb"},

            {KeyCode.JoystickButton6, "360_Back"},
            {KeyCode.JoystickButton7, "360_Alt_Start"},

            {KeyCode.JoystickButton8, "360_stick_l"},
            {KeyCode.JoystickButton9, "360_stick_r"},

            {KeyCode.JoystickButton15, "360_bigbutton"}
        };
        xbox360wirelessProfile.AxisMappings = new Dictionary<string, string>()
        {
            {"Joy Axis 2-", "360_stick_l-"},
            {"Joy Axis 2+", "360_stick_l+"},
            {"Joy Axis 1-", "360_stick_l-"},
            {"Joy Axis 1+", "360_stick_l+"},

            {"Joy Axis 5-", "360_stick_r-"},
            {"Joy Axis 5+", "360_stick_r+"},
            {"Joy Axis 4-", "360_stick_r-"},
            {"Joy Axis 4+", "360_stick_r+"},

            {"Joy Axis 7+", "360_dpad_u"},
            {"Joy Axis 7-", "360_dpad_d"},
            {"Joy Axis 6-", "360_dpad_l"},
            {"Joy Axis 6+", "360_dpad_r"},

            {"Joy Axis 9+", "360_lt"},
            {"Joy Axis 10+", "360_rt"}
        };
        // Same as the wired defaults except CameraToggle and VRCamReset, which use buttons 3 and 2
        // here.
        xbox360wirelessProfile.DefaultMapping = new Dictionary<string, string>()
        {
            {"Left", "Joy Axis 1-"},
            {"Right", "Joy Axis 1+"}, 
            {"Up", "Joy Axis 2-"},
            {"Down", "Joy Axis 2+"},

            {"MenuAction", "JoystickButton0"},
            {"MenuBack", "JoystickButton1"},
            {"Action", "JoystickButton0"},
            {"Pause", "JoystickButton7"},
            {"CameraToggle", "JoystickButton3"},
            {"VRCamReset", "JoystickButton2"},
            {"Screenshot", "JoystickButton6"},
            {"MenuPageLeft", "JoystickButton4"},
            {"MenuPageRight", "JoystickButton5"}
        };
        tempProfiles.Add(xbox360wirelessProfile);

        // --------------------- Dualshock 4, Windows
        ControllerProfile dualshockProfile = new ControllerProfile();
        dualshockProfile.HumanReadableName = "Dualshock 4";
        dualshockProfile.ID = "ds4";
        // Button numbering differs from the other two profiles: button 1 carries the cross glyph,
        // which the defaults use for MenuAction and Action.
        dualshockProfile.Keywords = new string[] { "dualshock 4", "Wireless Controller" };
        dualshockProfile.ButtonMappings = new Dictionary<KeyCode, string>()
        {
            {KeyCode.JoystickButton0, "ps_square"},
            {KeyCode.JoystickButton1, "ps_cross"},
            {KeyCode.JoystickButton2, "ps_circle"},
            {KeyCode.JoystickButton3, "ps_triangle"},

            {KeyCode.JoystickButton4, "ds4_l1"},
            {KeyCode.JoystickButton5, "ds4_r1"},

            {KeyCode.JoystickButton6, "ds4_l2"},
            {KeyCode.JoystickButton7, "ds4_r2"},

            {KeyCode.JoystickButton8, "ds4_share"},
            {KeyCode.JoystickButton9, "ds4_options"},

            {KeyCode.JoystickButton10, "ps_stick_l"},
            {KeyCode.JoystickButton11, "ps_stick_r"},
            
            {KeyCode.JoystickButton12, "ds4_psbutton"},
            {KeyCode.JoystickButton13, "ds4_touchbutton"}
        };
        // The right stick comes on axes 3 and 6 and the d-pad on 7 and 8. There are no trigger
        // axis entries, since buttons 6 and 7 carry the l2 and r2 glyphs.
        dualshockProfile.AxisMappings = new Dictionary<string, string>()
        {
            {"Joy Axis 1-", "ps_stick_l-"},
            {"Joy Axis 1+", "ps_stick_l+"},
            {"Joy Axis 2-", "ps_stick_l-"},
            {"Joy Axis 2+", "ps_stick_l+"},

            {"Joy Axis 3-", "ps_stick_r-"},
            {"Joy Axis 3+", "ps_stick_r+"},
            {"Joy Axis 6-", "ps_stick_r-"},
            {"Joy Axis 6+", "ps_stick_r+"},

            {"Joy Axis 8+", "ps_dpad_u"},
            {"Joy Axis 8-", "ps_dpad_d"},
            {"Joy Axis 7-", "ps_dpad_l"},
            {"Joy Axis 7+", "ps_dpad_r"},

        };
        dualshockProfile.DefaultMapping = new Dictionary<string, string>()
        {
            {"Left", "Joy Axis 1-"},
            {"Right", "Joy Axis 1+"}, 
            {"Up", "Joy Axis 2-"},
            {"Down", "Joy Axis 2+"},

            {"MenuAction", "JoystickButton1"},
            {"MenuBack", "JoystickButton2"},
            {"Action", "JoystickButton1"},
            {"Pause", "JoystickButton9"},
            {"CameraToggle", "JoystickButton0"},
            {"VRCamReset", "JoystickButton3"},
            {"Screenshot", "JoystickButton8"},
            {"MenuPageLeft", "JoystickButton4"},
            {"MenuPageRight", "JoystickButton5"}
        };
        tempProfiles.Add(dualshockProfile);

        // Assigned last, so Profiles is never seen partly filled.
        Profiles = tempProfiles;
    }
}
