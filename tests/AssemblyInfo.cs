using Xunit;

// Each test class starts the program, and the job storage that Hangfire's static API uses is
// one per process: the classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
