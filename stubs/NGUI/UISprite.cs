// A small replacement for the NGUI UI library: a sprite keeps the name of its atlas sprite.
public class UISprite : UIWidget
{
	public string spriteName = "";
}
