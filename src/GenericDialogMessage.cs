/// <summary>
/// Called when a dialog button is pressed.
/// </summary>
public delegate void GenericDialogMessage();
