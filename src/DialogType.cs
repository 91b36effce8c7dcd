/// <summary>
/// The buttons that NGUIManager.Dialog shows.
/// </summary>
public enum DialogType
{
	OK,
	CANCEL,
	OK_CANCEL,
	YES_NO,
	YES_NO_CANCEL,
	YES_VIEW_CANCEL,
	NO_BUTTONS
}
