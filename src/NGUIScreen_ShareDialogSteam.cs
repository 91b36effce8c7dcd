/*
 * Runs a dialog with a list of toggleable tags, an OK and Cancel pair and a workshop agreement
 * button. selectedTags holds the names of checked tags; OnTagClicked flips a tag in and out of it,
 * and OK or Cancel hide the dialog and invoke the stored callback if one is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class NGUIScreen_ShareDialogSteam : NGUIScreen_Base
{
    public List<string> selectedTags = new List<string>();

    private GenericDialogMessage onOKMessage;

    private GenericDialogMessage onCancelMessage;

    public UILabel title;

    public UITexture texture;

    public UILabel inputPrompt;

    public GameObject okButton;

    public GameObject cancelButton;

    public GameObject workshopAgreementButton;

    public NGUI_ListPopulator tagList;

    public void DoDialog(string title, string inputText, Texture2D texture, GenericDialogMessage onOK, GenericDialogMessage onCancel)
    {
    }
    
    public override void OnEnable()
    {
        base.OnEnable();
        // Handlers are assigned each enable, replacing any earlier ones.
        UIEventListener.Get(okButton).onClick = onClickOK;
        UIEventListener.Get(cancelButton).onClick = onClickCancel;
        UIEventListener.Get(workshopAgreementButton).onClick = onClickViewWorkshopAgreement;
    }

    private void OnTagClicked(GameObject obj)
    {
        // A tag is identified by the text of its child label named "Name", and the toggle is
        // forced to match list membership, so clicking a listed tag removes it and unchecks it.
        string tagName = obj.transform.Find("Name").GetComponent<UILabel>().text;
        UIToggle toggle = obj.GetComponent<UIToggle>();
        if (selectedTags.Contains(tagName))
        {
            selectedTags.Remove(tagName);
            toggle.value = false;
        }
        else
        {
            selectedTags.Add(tagName);
            toggle.value = true;
        }
    }

    private void onClickOK(GameObject obj)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("dialog OK");
        }
        // The dialog hides before the callback runs.
        gameObject.SetActive(false);
        if (onOKMessage != null)
        {
            onOKMessage();
        }
    }

    private void onClickCancel(GameObject obj)
    {
        gameObject.SetActive(false);
        if (onCancelMessage != null)
        {
            onCancelMessage();
        }
    }

    private void onClickViewWorkshopAgreement(GameObject obj)
    {
    }

    public override GameObject GetDefaultSelectedButton()
    {
        return okButton;
    }
}
