using Xunit;

// The stop tests end every process of the stack's names, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
