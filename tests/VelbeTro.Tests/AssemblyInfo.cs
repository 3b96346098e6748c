using Xunit;

// The app's pages, settings and both phones keep static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
