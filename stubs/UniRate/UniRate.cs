// Stand-in for UniRate, the "rate this app" prompt package (not on these machines; the prompt is not rebuilt): asking only counts the request, and the app stays unrated.
public class UniRate
{
    private static readonly UniRate instance = new UniRate();

    public static UniRate Instance { get { return instance; } }

    /// <summary>Never rated here: no prompt is ever shown.</summary>
    public bool ratedAnyVersion { get { return false; } }

    /// <summary>How many times the prompt was asked for.</summary>
    public int promptCount { get; private set; }

    public void PromptIfNetworkAvailable()
    {
        promptCount++;
    }
}
