using Xunit;

// The host stand-in's data (HostData) is one static store, and the answerers close any open window: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
