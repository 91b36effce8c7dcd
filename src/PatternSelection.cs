/// <summary>
/// Pairs a pattern index with its selection weight, both set by the constructor.
/// </summary>
public class PatternSelection
{
    public int patternIdx;
    public float patternWeight;

    public PatternSelection(int idx, float weight)
    {
        patternIdx = idx;
        patternWeight = weight;
    }
}
