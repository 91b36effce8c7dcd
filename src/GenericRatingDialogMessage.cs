/// <summary>
/// Called with the value chosen in the rating dialog.
/// </summary>
public delegate void GenericRatingDialogMessage(float value);
