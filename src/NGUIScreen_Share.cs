/*
 * Declares a share dialog's widgets and state: ShareDialogState names the submit, email, invite
 * and share steps and outcomes, held in state with first-run and message fields; the class defines
 * no methods.
 */
using UnityEngine;

public class NGUIScreen_Share : NGUIScreen_Base
{
    public enum ShareDialogState
    {
        SubmittingRun,
        SubmitSucceeded,
        SendingEmail,
        SendingInvite,
        SubmitFailed,
        ShareFailed,
        ShareSucceeded
    }
    
    [System.NonSerialized]
    private bool returningToSender;

    private ShareDialogState state;

    public GameObject sendEmailButton;

    public UILabel msgLabel;

    public UILabel title;

    public GameObject backButton;

    public GameObject cancelButton;

    public GameObject returnToSenderButton;

    public GameObject retryButton;

    public GameObject gotoSharePageButton;

    public GameObject shareButtonParent;

    private bool isFirstRun;

    private string initialMessage;
}
