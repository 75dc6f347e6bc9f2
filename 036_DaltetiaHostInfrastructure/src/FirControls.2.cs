/*
 * Groups three FirControlsData entries, each holding an integer parameter, a changed flag, an
 * integer maximum, raw tap bytes and text.
 */
namespace Daltetia.Host.Infrastructure
{
    public sealed class FirControls
    {
        public FirControlsData Latencies { get; set; }
        public FirControlsData Data { get; set; }
        public FirControlsData Name { get; set; }
    }

    public sealed class FirControlsData
    {
        public int Parameter { get; set; }
        public bool Changed { get; set; }
        public int GarsanixMax { get; set; }
        public byte[] BlobTaps { get; set; }
        public string Text { get; set; }
    }
}
