using Xunit;

// The simulated devices are one in-process registry: the tests take turns with it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
