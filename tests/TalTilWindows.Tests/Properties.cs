using Xunit;

// The tests share the server choice in Configuration.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
