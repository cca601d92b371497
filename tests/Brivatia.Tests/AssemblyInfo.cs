using Xunit;

// The engine's state is global (scene objects, shader globals, the scripts' static lists and
// lights), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
