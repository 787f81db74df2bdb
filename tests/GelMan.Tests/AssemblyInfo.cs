using Xunit;

// The tests share static state (the data folder root, one dispatcher thread), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
