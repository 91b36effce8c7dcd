/// <summary>
/// Downloadable content that a world belongs to.
/// </summary>
public interface IDLCItem
{
}
