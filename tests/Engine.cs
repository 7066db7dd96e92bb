using Xunit;

// The engine stand-in is one static world: tests take it in turn.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
