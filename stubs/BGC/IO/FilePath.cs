// Replacement for the BGC library's FilePath helpers.
using System.IO;
using System.Linq;

namespace BGC.IO
{
    public static class FilePath
    {
        /// <summary>Replaces characters a file name cannot hold with '_'; an empty result gives defaultValue.</summary>
        public static string SanitizeForFilename(string name, string defaultValue = "")
        {
            char[] invalid = Path.GetInvalidFileNameChars();
            string sanitized = new string((name ?? "").Select(c => invalid.Contains(c) ? '_' : c).ToArray()).Trim();
            return sanitized.Length == 0 ? defaultValue : sanitized;
        }
    }
}
