/*
 * Mutable holder for one control entry: Parameter, Changed flag, GarsanixMax, BlobTaps bytes and
 * Text.
 */
namespace Daltetia.Host.Infrastructure
{
    public sealed class FirControlsData
    {
        public int Parameter { get; set; }
        public bool Changed { get; set; }
        public int GarsanixMax { get; set; }
        public byte[] BlobTaps { get; set; }
        public string Text { get; set; }
    }
}
