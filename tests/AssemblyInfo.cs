using Xunit;

// The tests share the device drives, the kernel server and the FTP service: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
