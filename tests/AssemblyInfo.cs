using Xunit;

// The game keeps its managers in statics, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
