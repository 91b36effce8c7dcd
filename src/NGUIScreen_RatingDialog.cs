/*
 * Shows a slider dialog that maps the slider's 0 to 1 position onto a caller-given range and hands
 * the chosen value to a callback. DoDialog stores the range and callbacks and places the slider;
 * OnSliderChange converts positions back to values; OK and Cancel hide the dialog, invoke their
 * callback and exit the screen.
 */
using UnityEngine;

public class NGUIScreen_RatingDialog : NGUIScreen_Base
{
    private float minValue;

    private float maxValue;

    private float currentValue;

    private GenericRatingDialogMessage onOKMessage;

    private GenericDialogMessage onCancelMessage;

    public UISlider slider;

    public UILabel ratingLabel;

    public UILabel title;

    public GameObject okButton;

    public GameObject cancelButton;

    public GameObject downVoteButton;

    public GameObject upVoteButton;

    public void DoDialog(string title, float startValue, float minValue, float maxValue, int steps = 0, GenericRatingDialogMessage onOK = null, GenericDialogMessage onCancel = null)
    {
        gameObject.SetActive(true);
        downVoteButton.SetActive(false);
        upVoteButton.SetActive(false);
        this.title.text = title;
        // Normalises the start value to a slider position, e.g. 7 in the range 0 to 10 gives 0.7.
        slider.value = (startValue - minValue) / (maxValue - minValue);
        slider.numberOfSteps = steps;
        currentValue = startValue;
        ratingLabel.text = startValue.ToString();
        onOKMessage = onOK;
        onCancelMessage = onCancel;
        this.minValue = minValue;
        this.maxValue = maxValue;
    }

    public override void OnEnable()
    {
        base.OnEnable();
        // Handlers are assigned, not added, so re-enabling does not stack them.
        UIEventListener.Get(okButton).onClick = onClickOK;
        UIEventListener.Get(cancelButton).onClick = onClickCancel;
    }

    private void onClickOK(GameObject obj)
    {
        // The dialog hides before the callback runs, so a callback may open another screen.
        gameObject.SetActive(false);
        if (onOKMessage != null)
        {
            onOKMessage(currentValue);
        }
        OnScreenExit();
    }

    public void OnSliderChange()
    {
        // Inverse of the DoDialog mapping, e.g. position 0.7 over 0 to 10 gives 7;
        // UIProgressBar.current is the slider raising the change.
        float value = Mathf.Lerp(minValue, maxValue, UIProgressBar.current.value);
        ratingLabel.text = value.ToString();
        currentValue = value;
    }

    private void onClickCancel(GameObject obj)
    {
        gameObject.SetActive(false);
        if (onCancelMessage != null)
        {
            onCancelMessage();
        }
        OnScreenExit();
    }

    public override GameObject GetDefaultSelectedButton()
    {
        return okButton;
    }
}
