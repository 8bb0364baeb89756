/// <summary>
/// Word wrapping as a string method, handed on to AltaNix.Utilities.WrapText.
/// </summary>
public static class StringExtensions
{
    public static string WrapText(this string text, int wrapLimit)
    {
        return AltaNix.Utilities.WrapText(text, wrapLimit);
    }
}
