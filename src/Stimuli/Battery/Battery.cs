using System.Collections.Generic;
using System.IO;
using BGC.Parameters;
using LightJson.Serialization;

namespace Stimuli
{
    /// <summary>
    /// A named list of stages, saved as Batteries/NAME.json under the data path.
    /// </summary>
    public class Battery : CommonPropertyGroup
    {
        public string Name { get; set; }

        public List<BatteryStageInfo> Stages { get; set; }
    }

    /// <summary>
    /// A named list of batteries run one after another, saved as Protocols/NAME.json.
    /// </summary>
    public class Protocol : CommonPropertyGroup
    {
        public string Name { get; set; }

        public List<string> Batteries { get; set; }
    }

    /// <summary>
    /// Protocols, batteries and assessments: FOLDER/NAME.json under the data path.
    /// </summary>
    public static class ParameterFiles
    {
        /// <summary>Null when the file does not exist.</summary>
        public static T Load<T>(string folder, string name) where T : class
        {
            string path = Path.Combine(DataManagement.PathForDataSubDirectory(folder), name + ".json");
            if (string.IsNullOrEmpty(name) || !File.Exists(path))
            {
                return null;
            }

            return PropertySerializer.Construct<T>(JsonReader.ParseFile(path).AsJsonObject);
        }
    }
}
