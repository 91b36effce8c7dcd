/// <summary>
/// Whether the platform reports an item as owned.
/// </summary>
public enum ItemOwnershipState
{
	NotOwned,
	Owned
}
