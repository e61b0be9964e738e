// Replacement for the BGC library's GeneralPartLog: one JSON log file, rewritten as entries arrive.
// Task files name GeneralPartLog without importing BGC.Logging, as the library allowed.
global using BGC.Logging;
using System.IO;
using LightJson;

namespace BGC.Logging
{
    public class GeneralPartLog
    {
        private readonly string path;
        private readonly JsonObject document;
        private readonly JsonArray entries = new JsonArray();

        /// <summary>The log file's name (no folder).</summary>
        public string JsonFilename => Path.GetFileName(path);

        /// <summary>Writes the file at once with its header; entries follow under "Log".</summary>
        public GeneralPartLog(string path, JsonObject header)
        {
            this.path = path;
            document = new JsonObject
            {
                { "Header", header },
                { "Log", entries }
            };
            Write();
        }

        public void LogJsonObject(JsonObject data)
        {
            entries.Add(data);
            Write();
        }

        /// <summary>An entry naming an event, when it started (Epoch ms) and its data.</summary>
        public void LogJsonObject(string name, double time, JsonObject data)
        {
            LogJsonObject(new JsonObject
            {
                { "Name", name },
                { "Time", time },
                { "Data", data }
            });
        }

        private void Write()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, document.ToString(true));
        }
    }
}
