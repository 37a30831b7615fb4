using Xunit;

// Windows Forms under Mono draws through libgdiplus, which is not safe to use from several threads at once:
// the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
