using System;
using System.IO;
using Xunit;

// The simulated devices are one in-process registry: the tests take turns with it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal static class TestFiles
{
    /// <summary>stubs/devices.sample.json, found upwards from the test output folder.</summary>
    internal static readonly string Sample = FindSample();

    private static string FindSample()
    {
        var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "stubs", "devices.sample.json"))) dir = dir.Parent;
        return Path.Combine(dir.FullName, "stubs", "devices.sample.json");
    }
}
