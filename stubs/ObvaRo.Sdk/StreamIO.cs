// Stands in for the device SDK's stream I/O errors and its configuration (the simulated devices file).
using System;

namespace ObvaRo.StreamIO
{
    /// <summary>The link to a device could not be used.</summary>
    public class StreamIOException : Exception
    {
        public StreamIOException(string message) : base(message)
        {
        }
    }

    /// <summary>The device did not answer (it is not at its address, or no longer plugged in).</summary>
    public class StreamIOTimeoutException : StreamIOException
    {
        public StreamIOTimeoutException(string message) : base(message)
        {
        }
    }
}

namespace ObvaRo.Config
{
    /// <summary>The devices file: a JSON list of simulated devices, named by the environment variable OBVARO_DEVICES.</summary>
    public static class SdkConfig
    {
        public const string DevicesFileVariable = "OBVARO_DEVICES";

        public static string DevicesFile => Environment.GetEnvironmentVariable(DevicesFileVariable);
    }
}
