using Xunit;

// The stand-in engine is one global state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
