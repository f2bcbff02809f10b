/*
 * The open project's settings: ConfigDataInstance.CurrentProject is the ProjectConfig the
 * new-project wizard filled in. SaveAs writes it as JSON (UserConfiguration.json) into the project
 * folder, the connection data with its type name so a COM or TCP connection reads back as such.
 */
using System.IO;
using GaldeVik.ProjectForms;
using Newtonsoft.Json;

namespace GaldeVik.GeneralService
{
    public class UserConfiguration
    {
        public class ConfigData
        {
            public ProjectConfig CurrentProject { get; set; } = new ProjectConfig();
        }

        public static ConfigData ConfigDataInstance { get; set; } = new ConfigData();

        public static void SaveAs(string path)
        {
            string json = JsonConvert.SerializeObject(ConfigDataInstance, Formatting.Indented,
                new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });
            File.WriteAllText(path + "\\UserConfiguration.json", json);
        }
    }
}
