namespace Daltetia.Diagnostics
{
    /// <summary>
    /// Turns a byte array into a string, grouped by a word length that defaults to 64.
    /// </summary>
    public interface IByteArrayFormatter
    {
        /// <summary>
        /// Parses the specified values
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="wordLength">Length of the word.</param>
        /// <returns>Parsed string</returns>
        string Parse(byte[] values, int wordLength = 64);
    }
}
