using Xunit;

// Under Mono, MEF metadata views are generated on first use and doing that from two threads at
// once fails; the device, session and archive tests also share process-wide state. One at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
