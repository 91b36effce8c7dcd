/*
 * Holds the string keys under which settings, progress, controller choices and high scores are
 * saved.
 */
using UnityEngine;

public class SaveKeys {

    #region UGC SYNC KEYS
        public const string HasPlayedBasic = "HasPlayed_Basic";
        public const string HasPlayedApocalypse = "HasPlayed_Apocalypse";
        public const string HasPlayedLabyrinth = "HasPlayed_Labyrinth";
        public const string HasPlayedZen = "HasPlayed_Zen";



        public const string SendStats = "send_stats";
        public const string DeathTipIndex = "death_tip_index";

        /// <summary>
        /// The stored string differs from the constant's name; saved data is keyed by the string,
        /// so renaming the value would orphan existing saves.
        /// </summary>
        public const string DailyScoreDateTime = "DailyScoreDataTime";
        public const string DailyScoreDateCode = "DailyScoreDateCode";

        #region SHIP AND TRAIL ID
        public const string ShipIndex = "ShipIndex";
        public const string TrailIndex = "TrailIndex";
        #endregion
    #endregion
        #region NON-USER GAME SAVE
        public const string saveFileVersion = "gameversion";
        public const string gameVersion = "gameversionstring";
        public const string showedEditorHelp = "showed_editor_help";

        public const string option_MusicVolume = "opt_music_volume";
        public const string option_SFXVolume = "opt_sfx_volume";
        public const string disableCloudSave = "disable_cloud_save";
        public const string disableVSync = "disable_vsync";
    #endregion
        #region CONTROLLER STUFF
    /// <summary>
    /// RTSInput reads and writes these two keys as string literals rather than through these
    /// constants, so a change here must also be made there.
    /// </summary>
    public const string AttachedControllerName = "controllerProfile";
    public const string ControllerProfile = "savedControllerProfile";
    public const string TVOSCurrentControlMode = "TVOSCurrentControlMode";
    public const string IOSTouchMode = "IOSTouchMode";
        #endregion

    #region HIGHSCORE KEYS
    /// <summary>
    /// Each mode has an all-time key and a separate daily key.
    /// </summary>
    public const string BasicHighscore = "BasicHighscore";
    public const string BasicDailyHighscore = "BasicDailyHighscore";
    public const string ApocalypseHighscore = "ApocalypseHighscore";
    public const string ApocalypseDailyHighscore = "ApocalypseDailyHighscore";
    public const string LabyrinthHighscore = "LabyrinthHighscore";
    public const string LabyrinthDailyHighscore = "LabyrinthDailyHighscore";
    #endregion

}
