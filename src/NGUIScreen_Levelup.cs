/*
 * Shows a level-up screen whose panels fade in and out together. FadeInPanels activates the object
 * and plays every tween forward. FadeOutPanels plays them in reverse. When the first panel's tween
 * finishes with its alpha at 0, the screen deactivates itself and calls OnScreenExit, so panels[0]
 * is the one that decides when the screen exits.
 */
using UnityEngine;

public class NGUIScreen_Levelup : NGUIScreen_Base
{
    public GameObject nextBtn;
    public GameObject shareBtn;
    public TweenAlpha[] panels;

    public override GameObject GetDefaultSelectedButton()
    {
        return nextBtn;
    }

    void Awake()
    {
        // Fires after both fades. The alpha check tells the end of a fade-out apart from the end
        // of a fade-in.
        panels[0].AddOnFinished(delegate()
        {
            if (panels[0].GetComponent<UIPanel>().alpha == 0.0f)
            {
                gameObject.SetActive(false);

                OnScreenExit();
            }
        });

        // hide this for now becasue it doesnt work.
        shareBtn.SetActive(false);
        // The listener is attached even though the button is hidden, so showing the button is
        // enough to enable sharing.
        UIEventListener.Get(shareBtn).onClick += onClickLevelUp_Share;
    }

    /*
     * Builds the text for sharing a level up event.
     * For now it is only written to the log.
     */
    private void onClickLevelUp_Share(GameObject obj)
    {
        // the location of the new unlock.
        Player player = GameState.Instance().mPlayer;
        // Reads the definition at Level - 2 and the unlock at the Objectives screen's
        // ItemDisplayIndex - 1. Both indexes come from other objects and are not range-checked
        // here.
        PlayerLevelDefinition levelDef = player.StatsLogic().GetLevelDef(player.Stats(), player.Stats().Level - 2);
        int itemDisplayIndex = NGUIManager.Instance().screen_Objectives.ItemDisplayIndex;
        int index = itemDisplayIndex - 1;

        string itemName = GameState.Instance().mPlayer.StatsLogic().GetItemUnlock(levelDef.mUnlocks[index]).mItemName;

        string shareText = "I just unlocked " + itemName + " in #racethesun.";
        Debug.Log("SHARE: " + shareText);
    }

    public void FadeInPanels()
    {
        // Activated first because tweens on an inactive object do not play.
        gameObject.SetActive(true);

        for(int i = 0; i < panels.Length; ++i)
        {
            panels[i].PlayForward();
        }
    }

    public void FadeOutPanels()
    {
        for (int i = 0; i < panels.Length; ++i)
        {
            panels[i].PlayReverse();
        }
    }
}
