using Xunit;

// The endpoint service listens on the fixed port of its App.config, and Windows Forms runs on one UI thread:
// the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
