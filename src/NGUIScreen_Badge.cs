/*
 * Lets the player pick a decal for each wing of a ship preview, and shows each choice through two
 * Projector materials. Init builds the list of ItemID values whose enum names contain "Decal", and
 * hides the right-wing view until its feature is unlocked. OnEnable then calls UpdateDecalList,
 * which turns that list into row data for the populator. A click on an unlocked row reaches
 * onClickAssignDecal, which writes the decal id, or -1 for none, into the shared player stats and
 * rebuilds the rows. isRightWing decides which wing a click and the assigned overlay refer to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NGUIScreen_Badge : MonoBehaviour
{
    /// <summary>
    /// Candidate decals in enum-name order; filled only on the first Init call, so entries are
    /// never added twice.
    /// </summary>
    private List<ItemID> decalList = new List<ItemID>();

    private GameObject decalTemplateObj;
	public NGUI_ListPopulator availableBadgeList;

    public Projector leftWing;
    public Projector rightWing;
    Material leftWingMat;
    Material rightWingMat;

    /// <summary>
    /// Picks which wing this view edits: the clicked row, the overlay check and the visibility
    /// check all read it.
    /// </summary>
    public bool isRightWing = false;

    public Texture lockedTexture;
    public Texture defaultTexture;

    bool initialized = false;
    
    void Start()
    {
        Init();
    }

    public void ResetWingDecals()
    {
        // Both wings are redrawn from the stored stat ids, whichever wing this view edits; -1
        // gives defaultTexture.
        if (GameState.Instance())
        {
            PlayerCurrentStats stats = GameState.Instance().mStats;
            NGUIScreen_Badge.SetDecalToMaterial(leftWingMat, GetTextureFromInt(stats.leftDecal));
            NGUIScreen_Badge.SetDecalToMaterial(rightWingMat, GetTextureFromInt(stats.rightDecal));
        }
    }

    public void Init()
    {
        if (initialized == false)
        {
            initialized = true;

            leftWingMat = leftWing.material;
            rightWingMat = rightWing.material;

            if (GameState.Instance())
            {
                PlayerCurrentStats stats = GameState.Instance().mStats;
                NGUIScreen_Badge.SetDecalToMaterial(leftWingMat, GetTextureFromInt(stats.leftDecal));
                NGUIScreen_Badge.SetDecalToMaterial(rightWingMat, GetTextureFromInt(stats.rightDecal));
            }

            // assemble list of all decals that exist

            string[] names = System.Enum.GetNames(typeof(ItemID));

            // Each name's position in the GetNames array is cast to ItemID, which matches the enum
            // value only when ItemID's values run 0, 1, 2... with no gaps.
            for (int x = 0; x < names.Length; x++)
            {
                if (names[x].Contains("Decal"))
                {
                    decalList.Add((ItemID)x);
                }
            }
        }

        // Runs on every call, not just the first, so each re-enable re-checks the unlock.
        GameState game = GameState.Instance();

        if (game)
        {
            // right wing decal will be locked when a certain lvl-up is in effect
            bool display = !isRightWing || game.mStatsLogic.IsItemUnlocked(game.mStats, ItemID.Feature_BadgeArea2);

            // Left-wing views always stay active; a right-wing view stays inactive until
            // Feature_BadgeArea2 is unlocked.
            this.gameObject.SetActive(display);
        }
    }

    public void SelectListObject()
    {
        NGUIManager.SetSelectedObject(availableBadgeList.gameObject);
    }

    void OnEnable()
    {
        if(!initialized)
        {
            Init();
        }

        UpdateDecalList();
    }

    void Update()
    {
        
    }

	void UpdateDecalList()
	{
        if(availableBadgeList == null)
        {
            Debug.LogError("availableBadgeList was null!");
            return;
        }

        // The focused row is remembered by position, so focus can be put back on the row at the
        // same position after the rebuild.
        int selectedIndex = -1;

        for (int x = 0; x < availableBadgeList.transform.childCount; x++)
        {
            if (NGUIManager.SelectedObject() == availableBadgeList.transform.GetChild(x).gameObject)
            {
                selectedIndex = x;
                break;
            }
        }

        if (GameState.Instance())
        {
            List<System.Collections.Hashtable> itemList = new List<System.Collections.Hashtable>();

            PlayerStats statsLogic = GameState.Instance().mStatsLogic;
            PlayerCurrentStats currentStats = GameState.Instance().mStats;

            for (int x = 0; x < decalList.Count; x++)
            {
                System.Collections.Hashtable item = new System.Collections.Hashtable();

                ItemID itemID = decalList[x];
                ItemUnlock unlock = statsLogic.GetItemUnlock(itemID);

                // Decals with no unlock entry are left out, so a row's position counts only the
                // decals that have one.
                if (unlock != null)
                {
                    // Locked decals show a placeholder title and icon and get no OnClick entry, so
                    // only unlocked rows call onClickAssignDecal.
                    string displayTitle = "LOCKED";
                    Texture icon =  this.lockedTexture;

                    bool isUnlocked = statsLogic.IsDecalUnlocked(currentStats, itemID);

                    if(isUnlocked)
                    {
                        displayTitle = unlock.mItemName;
                        icon = unlock.mItemTexture;
                    }

                    // The overlay marks the row whose id equals the stored id of the wing this
                    // view edits; -1 matches no row.
                    bool isAssigned = false;

                    if(isRightWing)
                    {
                        isAssigned = (int)unlock.mItemID == currentStats.rightDecal;
                    }
                    else
                    {
                        isAssigned = (int)unlock.mItemID == currentStats.leftDecal;
                    }

                    item["overlay"] = isAssigned;
                    item["name"] = displayTitle;
                    item["icon"] = icon;

                    if (isUnlocked)
                    {
                        item["OnClick"] = new UIEventListener.VoidDelegate(this.onClickAssignDecal);
                    }

                    itemList.Add(item);
                }
            }

            // Row data replaces the list's contents, then keys are set up and the grid is re-laid
            // out before focus is restored by index.
            availableBadgeList.SetListData(itemList);
            availableBadgeList.SetupKeys();
            availableBadgeList.GetComponent<UIGrid>().Reposition();

            if(selectedIndex >=0)
            {
                NGUIManager.SetSelectedObject(availableBadgeList.transform.GetChild(selectedIndex).gameObject);
            }
        }

        // Redraws both wings last, so the previews match the stored ids the rows were built from.
        ResetWingDecals();
    }

    public void SetDecalAssignTab(bool isRight)
    {
        this.isRightWing = isRight;
    }

    void onClickAssignDecal(GameObject gobj)
    {
        PlayerStats statsLogic = GameState.Instance().mStatsLogic;
        PlayerCurrentStats stats = GameState.Instance().mStats;

        // The clicked child's name is parsed as its row position, so the populator must name
        // children by their position; rows skip the decals with no unlock entry.
        ItemID itemID = decalList.FindAll(d => statsLogic.GetItemUnlock(d) != null)[int.Parse(gobj.name)];
        ItemUnlock item = statsLogic.GetItemUnlock(itemID);

        // Clicking the decal already on this wing clears it. With rightDecal 12, a click on decal
        // 12 sets it to -1 and shows defaultTexture, while a click on decal 15 sets it to 15.
        if(isRightWing)
        {
            // de-assign if same
            if(stats.rightDecal == (int)item.mItemID)
            {
                NGUIScreen_Badge.SetDecalToMaterial(rightWingMat, defaultTexture);
                stats.rightDecal = -1;
            }
            else
            {
                NGUIScreen_Badge.SetDecalToMaterial(rightWingMat, item.mItemTexture);
                stats.rightDecal = (int)item.mItemID;
            }
        }
        else
        {
            // de-assign if same
            if(stats.leftDecal == (int)item.mItemID)
            {
                NGUIScreen_Badge.SetDecalToMaterial(leftWingMat, defaultTexture);
                stats.leftDecal = -1;
            }
            else
            {
                NGUIScreen_Badge.SetDecalToMaterial(leftWingMat, item.mItemTexture);
                stats.leftDecal = (int)item.mItemID;
            }
        }

        // Rebuilding moves the assigned overlay to the new choice and redraws both wings.
        UpdateDecalList();
    }

    /// <summary>
    /// Static, so it needs only a material; the wing materials come from each Projector's material
    /// in Init.
    /// </summary>
    public static void SetDecalToMaterial(Material mat, Texture tex)
    {
        mat.SetTexture("_ShadowTex", tex);
    }

    Texture GetTextureFromInt(int decalIndex)
    {
        // -1 is the stored value for no decal; an id without an unlock entry, or a missing
        // GameState, gives null.
        if(decalIndex == -1)
        {
            return defaultTexture;
        }
        else if (GameState.Instance())
        {
            ItemUnlock unlock = GameState.Instance().mStatsLogic.GetItemUnlock((ItemID)decalIndex);

            if(unlock == null)
            {
                return null;
            }

            return unlock.mItemTexture;
        }

        return null;
    }
}
