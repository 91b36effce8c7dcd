/// <summary>
/// Checks the text entered in an input dialog: an empty result accepts it, any other result is the
/// error to show.
/// </summary>
public delegate string StringDialogMessageValidate(string input);
