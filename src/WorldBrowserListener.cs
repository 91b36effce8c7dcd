/// <summary>
/// Told by the WorldBrowser when a world is selected.
/// </summary>
public interface WorldBrowserListener
{
	void NotifyWorldSelected(WorldInfo info);
}
