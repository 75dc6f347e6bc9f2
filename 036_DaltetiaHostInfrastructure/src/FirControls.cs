/*
 * Groups three FirControlsData entries: Latencies, Data and Name.
 */
namespace Daltetia.Host.Infrastructure
{
    public sealed class FirControls
    {
        public FirControlsData Latencies { get; set; }
        public FirControlsData Data { get; set; }
        public FirControlsData Name { get; set; }
    }
}
