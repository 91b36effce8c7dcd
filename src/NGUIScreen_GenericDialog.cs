/*
 * Shows one reusable modal dialog with a title, either a message or a text input, and up to three
 * buttons whose visibility, labels and left/right key navigation follow the DialogType. DoDialog
 * sets all of this and stores the callbacks. DoDialogWithInput calls DoDialog first and then swaps
 * the message label for the input box. OnEnable wires the buttons to the click handlers, each of
 * which hides the screen before running its callback. Update appends a live countdown to the
 * message when one was requested.
 */
using UnityEngine;


// Handles modal dialogs.
public class NGUIScreen_GenericDialog : NGUIScreen_Base 
{
	public UILabel  title;
	public UILabel  	msg;
	public UIInput  	inputBox;
	public UILabel  	inputPrompt;
	public GameObject 	okButton;
	public GameObject 	cancelButton;
	public GameObject 	noButton;
	public UIGrid 		buttonGrid;
	private StringDialogMessageValidate onOKInputMessage;
	private GenericDialogMessage onOKMessage;
	private GenericDialogMessage onCancelMessage;
	private GenericDialogMessage onNoMessage;
	private GameObject previousSelection;

	/// <summary>
	/// Set by DoDialog and read each frame by Update; mOriginalText keeps the bare message so the
	/// seconds are re-appended rather than accumulated.
	/// </summary>
	private bool mCountdown;
	private float mSeconds;
	private float mElapsedTime;
	private string mOriginalText;
	
	void Update()
	{
		if( mCountdown )
		{
			mElapsedTime += Time.deltaTime;

			// The cast truncates: with 10 seconds and 3.4 elapsed, 6.6 becomes 6 and the label
			// reads "message 6".
			int secondsLeft = (int)(mSeconds - mElapsedTime);
			msg.text = mOriginalText +" "+ secondsLeft;
		}
	}
	
	public void DoDialog( 	string 					title, 
							string 					message, 
							DialogType				type, 
							GenericDialogMessage	onOK, 
							GenericDialogMessage	onCancel, 
							GenericDialogMessage 	onNo, 
							int						countdownSeconds = 0 )
	{
		Debug.Log("dialog title: "+title+" message: "+message);
	
		mCountdown = countdownSeconds == 0? false: true;
		mSeconds = countdownSeconds;
		mElapsedTime = 0;
		
		mOriginalText = message;
		
		// Deactivating first makes the later SetActive(true) run OnDisable and then OnEnable, so
		// OnScreenExit runs and the click handlers are re-registered even if the dialog was
		// already showing.
		if( this.gameObject.activeInHierarchy )
			this.gameObject.SetActive( false );

		this.title.text = title;
		if( mCountdown )
			this.msg.text = message +" "+ countdownSeconds.ToString();
		else
			this.msg.text = message;
		// OK shows for every type except NO_BUTTONS and CANCEL; for YES_NO, OK and No show while
		// Cancel stays hidden.
		bool	showOK = (type != DialogType.NO_BUTTONS && type != DialogType.CANCEL);
		bool	showCancel = (type == DialogType.OK_CANCEL || type == DialogType.YES_NO_CANCEL || type == DialogType.YES_VIEW_CANCEL || type == DialogType.CANCEL);
		bool 	showNo = (type == DialogType.YES_NO || type == DialogType.YES_NO_CANCEL || type == DialogType.YES_VIEW_CANCEL);
		
		okButton.SetActive(showOK);
		cancelButton.SetActive(showCancel);
		noButton.SetActive(showNo);
		this.gameObject.SetActive(true);
		
		if( type == DialogType.YES_NO
		   || type == DialogType.YES_NO_CANCEL
		   || type == DialogType.YES_VIEW_CANCEL
		   )
		{
			// we need to change up OK and cancel to be YES NO
			okButton.GetComponentInChildren<UILabel>().text = "YES";
			// Chains YES, NO, CANCEL left to right so key focus moves across the three buttons in
			// order.
			okButton.GetComponent<UIKeyNavigation>().onRight = noButton;
			noButton.GetComponent<UIKeyNavigation>().onLeft = okButton;
			noButton.GetComponent<UIKeyNavigation>().onRight = cancelButton;
			cancelButton.GetComponent<UIKeyNavigation>().onLeft = noButton;
		}
		else
		{
			if( okButton.activeSelf )
			{
				okButton.GetComponentInChildren<UILabel>().text = "OK";
				okButton.GetComponent<UIKeyNavigation>().onRight = cancelButton;
			}
			if( cancelButton.activeSelf )
			{
				cancelButton.GetComponent<UIKeyNavigation>().onLeft = okButton;
			}
		}
		if( noButton.activeSelf )
		{
			if( type == DialogType.YES_VIEW_CANCEL )
			{
				noButton.GetComponentInChildren<UILabel >().text = "VIEW TERMS";
			}
			else
			{
				noButton.GetComponentInChildren<UILabel >().text = "NO";
			}
		}
		
		inputBox.gameObject.SetActive( false );
		inputPrompt.gameObject.SetActive(false);
		msg.gameObject.SetActive( true );
		
		// Clearing the validator stops a plain DoDialog call from keeping an input handler left by
		// an earlier DoDialogWithInput.
		onOKInputMessage = null;
		onOKMessage = onOK;
		onCancelMessage = onCancel;
		onNoMessage = onNo;
		
		// Reformat order
		buttonGrid.Reposition();
	}
	
	public void DoDialogWithInput(	string					title, 
									string 					message, 
									bool 					showOK, 
									bool 					showCancel, 
									StringDialogMessageValidate 	onOK, 
									GenericDialogMessage	onCancel )
	{
		DialogType type = showOK? ( showCancel? DialogType.OK_CANCEL: DialogType.OK ): ( showCancel? DialogType.CANCEL: DialogType.NO_BUTTONS );

		// The plain OK callback is null because OK goes to the validator instead, which must be
		// assigned after this call since DoDialog resets it.
		this.DoDialog( title, message, type, null, onCancel, null );
		inputBox.gameObject.SetActive( true );
		inputPrompt.gameObject.SetActive(true);
		msg.gameObject.SetActive( false );
	
		inputPrompt.text = message;

		onOKInputMessage = onOK;
	}

	public override void OnEnable()
	{
		base.OnEnable();
	
		UIEventListener.Get( okButton ).onClick = onClickOK;
		UIEventListener.Get( cancelButton ).onClick = onClickCancel;
		UIEventListener.Get( noButton ).onClick = onClickNo;
	}
	
	public override void OnDisable()
	{
		base.OnDisable();
		OnScreenExit();
	}

	void onClickOK( GameObject obj )
	{
		// If the handler returns a non-empty string, that string becomes the prompt text as an
		// error message and the dialog stays open. An empty string means the input was accepted.
		if( onOKInputMessage != null )
		{
			StringDialogMessageValidate inputHandler = onOKInputMessage;
			string result = onOKInputMessage( inputBox.value );
			// If the handler replaced the validator, for example by opening a new dialog here
			// through DoDialog or DoDialogWithInput, that new dialog is left untouched.
			if(	inputHandler == onOKInputMessage )
			{
				if( result == "" )		
					this.gameObject.SetActive( false );
				else
					inputPrompt.text = result;
				return;
			}
		}
		else
		{
			this.gameObject.SetActive( false );
			if( onOKMessage != null )		
				onOKMessage();
		}
	}

	void onClickCancel( GameObject obj )
	{
		// Hiding before the callback means a dialog the callback opens on this screen is not
		// hidden afterwards.
		this.gameObject.SetActive( false );
		if( onCancelMessage != null )		
			onCancelMessage();
	}
	
	void onClickNo( GameObject obj )
	{
		this.gameObject.SetActive( false );
		if( onNoMessage != null )		
			onNoMessage();
	}
	
	/// <summary>
	/// Initial focus prefers OK, then Cancel; the No button is not considered.
	/// </summary>
	public 	override GameObject				GetDefaultSelectedButton()
	{
		if( okButton.activeSelf )
			return okButton;
		else if( cancelButton.activeSelf )
			return cancelButton;
		else
			return null;
	}
}
