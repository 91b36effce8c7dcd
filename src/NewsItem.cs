/// <summary>
/// Holds one news entry: ID, title, description, click and image URLs, and an optional texture,
/// each stored from the constructor's arguments.
/// </summary>
public class NewsItem
{
    public string iD;
    public string title;
    public string description;
    public string clickURL;
    public string imageURL;
    public UnityEngine.Texture2D texture;

    public NewsItem(string Id, string Title, string Desc, string ClickURL, string ImageURL, UnityEngine.Texture2D tex)
    {
        iD = Id;
        title = Title;
        description = Desc;
        clickURL = ClickURL;
        texture = tex;
        imageURL = ImageURL;
    }
}
