/*
 * Runs a login dialog whose actual sign-in is done by a callback the caller supplies.
 * DoLoginDialog stores the sign-in and cancel callbacks, wires the buttons, fills in default
 * credentials and, when a non-empty username and a password are given, starts a login straight
 * away. The sign-in callback receives success and failure actions: success hides the dialog, and
 * failure shows the reason in the message label. Cancel hides the dialog through a named UI event
 * and then calls the caller's cancel action.
 */
using System;
using UnityEngine;

public class NGUIScreen_Login : NGUIScreen_Base
{
    private FlippflyUser user;
    public GameObject login_btn;
    public GameObject offline_btn;
    public GameObject register_btn;
    private SignInCallback signInCallback;
    private Action cancelSignInCallback;

    public UIInput passwordInput;

    /// <summary>
    /// The implementer must call exactly one of the two actions: success hides the dialog, and
    /// onFail shows its string as the dialog message.
    /// </summary>
    public delegate void SignInCallback(string username, string Password, Action success, Action<string> onFail);

    /// <summary>
    /// Both callbacks are required. If either is null, the call logs an error and shows nothing.
    /// </summary>
    public void DoLoginDialog(string defaultUsername, string defaultPassword, SignInCallback onSignIn, Action onCancel)
    {
        if (onSignIn == null || onCancel == null)
        {
            Debug.LogError("Bad function call to DoLoginDialog");
            return;
        }

        Debug.Log("Show Login Dialog");
        gameObject.SetActive(true);
        UICamera.disableInput = false;
        signInCallback = onSignIn;
        cancelSignInCallback = onCancel;
        SetLoginDialogMsg("Please Login:");
        // Assigned with = rather than +=, so opening the dialog again replaces these handlers
        // instead of stacking them.
        UIEventListener.Get(login_btn).onClick = onClick_Login;
        UIEventListener.Get(offline_btn).onClick = onClick_Cancel;
        UIEventListener.Get(register_btn).onClick = onClick_Register;

        GameObject enteredUsername = GameObject.Find("Login_Username");
        GameObject enteredPassword = GameObject.Find("Login_Password");

        // The default credentials are written only when both named objects exist in the scene. The
        // auto-login below runs either way.
        if (enteredUsername && enteredPassword)
        {
            enteredUsername.GetComponent<UILabel>().text = defaultUsername;
            passwordInput.value = defaultPassword;
        }

        // Auto-login needs a non-empty username and a non-null password, which may be empty.
        if (defaultUsername != null && defaultPassword != null && defaultUsername != "")
        {
            onClick_Login(null);
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();
    }

    public override void OnDisable()
    {
        base.OnDisable();
        // Reenable this just in case.
        if (!GameState.loadSequenceDone)
        {
            UICamera.disableInput = true;
        }
    }

    /// <summary>
    /// Also called with null for auto-login. The username is read back from the Login_Username
    /// label, so it is the default username or whatever the label currently shows.
    /// </summary>
    public void onClick_Login(GameObject obj)
    {
        if (signInCallback != null)
        {
            string username = GameObject.Find("Login_Username").GetComponent<UILabel>().text;
            string password = passwordInput.value;

            SetLoginDialogMsg("Logging in...");

            signInCallback(username, password, delegate()
            {
                gameObject.SetActive(false);
            },
            delegate(string failReason)
            {
                SetLoginDialogMsg(failReason);
            });
        }
    }

    /// <summary>
    /// Hides the dialog before calling the cancel action, so that action sees the dialog already
    /// closed.
    /// </summary>
    private void onClick_Cancel(GameObject obj)
    {
        HideLoginDialog();

        if (cancelSignInCallback != null)
        {
            cancelSignInCallback();
        }
    }



    private void onClick_Register(GameObject obj)
    {
        RaceTheSunHUD.DoOpenURL("http://www.game-studio.example/my-account");
    }


    /// <summary>
    /// Static and event-based, so callers can close the dialog without a reference to this screen.
    /// </summary>
    public static void HideLoginDialog()
    {
        Debug.Log("HideLoginDialog");
        NGUIManager.ActivateCodeEvent("DeactivateLoginDialog");
    }

    /// <summary>
    /// Updates the label named Login_Msg through NGUIManager. It is also used to show sign-in
    /// failure reasons.
    /// </summary>
    public static void SetLoginDialogMsg(string msg)
    {
        NGUIManager.UpdateLabel("Login_Msg", msg);
    }

    public override GameObject GetDefaultSelectedButton()
    {
        return login_btn;
    }
}
