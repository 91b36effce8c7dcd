// A small replacement for the NGUI UI library: a label keeps its text (BBCode and all) verbatim.
public class UILabel : UIWidget
{
	string mText = "";

	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; }
	}
}
