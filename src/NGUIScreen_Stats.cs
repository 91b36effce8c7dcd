/*
 * Fills a list with one name and value row per high score or lifetime stat. Init runs
 * UpdateStatList, which needs a GameState: it detaches the template once, deletes the list's
 * children, adds rows through SetNewNameAndNumber and then sets up keys and re-lays the grid. Mode
 * high scores appear only when that mode is unlocked.
 */
using UnityEngine;

public class NGUIScreen_Stats : MonoBehaviour
{
	private GameObject statsTemplateObj;

	public NGUI_ListPopulator statsList;

	public void Init()
	{
		UpdateStatList();
	}
	
	private void UpdateStatList()
	{
		if (GameState.Instance())
		{
            PlayerStats statsLogic = GameState.Instance().mStatsLogic;
            PlayerCurrentStats mStats = GameState.Instance().mStats;
            if (statsTemplateObj == null)
			{
                // The template is taken out of the list and hidden once, so DeleteAllChildren and
                // the grid layout skip it; the null check keeps it from being searched for again.
                statsTemplateObj = statsList.transform.Find("StatsTemplate").gameObject;
                statsTemplateObj.transform.parent = null;
                statsTemplateObj.SetActive(false);
			}
            NGUIManager.DeleteAllChildren(statsList.gameObject);
			// The "n0" format adds group separators and drops decimals, e.g. 1234567 becomes
			// "1,234,567" in an English culture.
			SetNewNameAndNumber(StringManager.GetString("menuStats_BasicHighScore"), SaveGame.GetLong("BasicHighscore").ToString("n0"));
			if (GameState.Instance().mStatsLogic.IsItemUnlocked(GameState.Instance().mStats, ItemID.Feature_ApocalypseMode))
			{
				SetNewNameAndNumber(StringManager.GetString("menuStats_ApocHighScore"), SaveGame.GetLong("ApocalypseHighscore").ToString("n0"));
			}
			if (GameState.Instance().mStatsLogic.IsItemUnlocked(GameState.Instance().mStats, ItemID.Feature_LabyrinthMode))
			{
				SetNewNameAndNumber(StringManager.GetString("menuStats_LabyrinthHighScore"), SaveGame.GetLong("LabyrinthHighscore").ToString("n0"));
			}
            SetNewNameAndNumber(StringManager.GetString("menuStats_Rounds"), statsLogic.GetStat(mStats, PlayerStatType.RoundsPlayed).ToString("n0"));
            // Converts seconds to hours with two decimals, e.g. 5400 seconds gives "1.50".
            SetNewNameAndNumber(StringManager.GetString("menuStats_Hours"), (statsLogic.GetStat(mStats, PlayerStatType.SecondsPlayed) / 3600f).ToString("0.00"));
			SetNewNameAndNumber(StringManager.GetString("menuStats_Tris"), statsLogic.GetStat(mStats, PlayerStatType.CoinsCollected).ToString("n0"));
			SetNewNameAndNumber(StringManager.GetString("menuStats_Points"), statsLogic.GetStat(mStats, PlayerStatType.Score).ToString("n0"));
            SetNewNameAndNumber(StringManager.GetString("menuStats_Regions"), statsLogic.GetStat(mStats, PlayerStatType.RegionsCleared).ToString("n0"));
            SetNewNameAndNumber(StringManager.GetString("menuStats_Boosts"), statsLogic.GetStat(mStats, PlayerStatType.SpeedBoosts_Collected).ToString("n0"));
            SetNewNameAndNumber(StringManager.GetString("menuStats_Rolls"), statsLogic.GetStat(mStats, PlayerStatType.BarrelRolls).ToString("n0"));
            SetNewNameAndNumber(StringManager.GetString("menuStats_Jumps"), statsLogic.GetStat(mStats, PlayerStatType.JumpPowerupsUsed).ToString("n0"));
            SetNewNameAndNumber(StringManager.GetString("menuStats_Portals"), statsLogic.GetStat(mStats, PlayerStatType.UserPortalsUsed).ToString("n0"));
            SetNewNameAndNumber(StringManager.GetString("menuStats_Distance"), statsLogic.GetStat(mStats, PlayerStatType.DistanceTraveled).ToString("n0"));
            // Keys and layout are set only after every row has been added.
            statsList.SetupKeys();
			statsList.GetComponent<UIGrid>().Reposition();
		}
	}

    /// <summary>
    /// Called by name through SendMessage when this page becomes current.
    /// </summary>
    public void SelectListObject()
    {
        NGUIManager.SetSelectedObject(statsList.gameObject);
    }

	private void SetNewNameAndNumber(string name, string val)
	{
        // Each row clones prefabItem under the list and needs children named "stats_name" and
        // "stats_description" with UILabels.
        GameObject obj = NGUITools.AddChild(statsList.gameObject, statsList.prefabItem);
        obj.SetActive(true);
        obj.name = name;
		obj.transform.Find("stats_name").gameObject.GetComponent<UILabel>().text = name;
		obj.transform.Find("stats_description").gameObject.GetComponent<UILabel>().text = val;
	}
}
