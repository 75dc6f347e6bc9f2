namespace Daltetia.IO.Virtual.Providers
{
    /// <summary>
    /// Source of the values pushed into virtual input meters.
    /// </summary>
    internal interface IMeterValueSource
    {
        /// <summary>
        /// Produce the next 16-bit meter sample bounded to <c>[min, max]</c>.
        /// </summary>
        short Next(int min, int max);
    }
}
