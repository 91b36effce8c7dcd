// A small replacement for the NGUI UI library: the legacy key navigation component, with the same links.
public class UIButtonKeys : UIKeyNavigation
{
}
