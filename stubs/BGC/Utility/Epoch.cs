// Replacement for the BGC library's Epoch: wall-clock time stamps.
using System;

namespace BGC.Utility
{
    public static class Epoch
    {
        /// <summary>Milliseconds since the Unix epoch (UTC).</summary>
        public static double Time => (DateTime.UtcNow - DateTime.UnixEpoch).TotalMilliseconds;
    }
}
