/*
 * The program's configuration, read once from MonitorData\Configuration.xml beside the exe: the
 * software settings (language, sample folder, stiffness presets) and the drive configuration
 * (self-learning items, scope channel items, parameter groups, motor list). SaveXmlFile and
 * SaveVersionInfoFile write a project's copy in the same layout. A missing or unreadable file is
 * logged and leaves the lists empty and the language en-US.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using GaldeVik.Protocol;
using GaldeVik.ProtocolUpLayer.Protocol;

namespace GaldeVik.GeneralService
{
    public class ConfigurationProcess
    {
        private static readonly string configFile = GlobalPara.MonitorDataPath + "\\Configuration.xml";
        private static ConfigurationFile data;

        private static ConfigurationFile Data
        {
            get
            {
                if (data == null)
                {
                    try
                    {
                        data = XmlHelper.XmlDeserializeFromFile<ConfigurationFile>(configFile, Encoding.UTF8);
                    }
                    catch (Exception e)
                    {
                        Log4NetWrapper.Instance.LogWarn("ConfigurationProcess", "Load", e.Message);
                        data = new ConfigurationFile();
                    }
                }
                return data;
            }
        }

        public static class ConfigurationSoftware
        {
            /// <summary>"en-US" or "zh-CN": picks Cultures\Culture_&lt;Language&gt;.xaml and the workbooks.</summary>
            public static string Language { get; set; } = Data.Software.Language;
            public static string SampleFilePath { get; set; } = Data.Software.SampleFilePath ?? "";
            /// <summary>One preset per stiffness level, level 0 first.</summary>
            public static List<StiffnessInfo> StiffnessInfos { get; set; } = Data.Software.StiffnessInfos;
        }

        public static class ConfigInfoInstance
        {
            public static List<SelfLearningInfo> SelfLearningItems { get; set; } = Data.SelfLearningItems;
            /// <summary>Scope channel items; their order gives each item's data index.</summary>
            public static List<ChannelInfo> ChannelCfgItems_en { get; set; } = Data.ChannelCfgItems_en;
            public static List<ParaGroupType> ParaGroupItems { get; set; } = Data.ParaGroupItems;

            public static List<MotorInfo> GetMotorInfoList()
            {
                return Data.MotorInfoList;
            }
        }

        /// <summary>
        /// Writes the configuration with the drive's channel and self-learning items.
        /// </summary>
        public static void SaveXmlFile(string path, List<ChannelInfo> chInfoList, List<SelfLearningInfo> slInfoList)
        {
            ConfigurationFile file = Current();
            file.ChannelCfgItems_en = chInfoList;
            file.SelfLearningItems = slInfoList;
            XmlHelper.XmlSerializeToFile(file, path, Encoding.UTF8);
        }

        /// <summary>
        /// Writes the configuration as it stands.
        /// </summary>
        public static void SaveVersionInfoFile(string path)
        {
            XmlHelper.XmlSerializeToFile(Current(), path, Encoding.UTF8);
        }

        private static ConfigurationFile Current()
        {
            return new ConfigurationFile
            {
                Software = new SoftwareSettings
                {
                    Language = ConfigurationSoftware.Language,
                    SampleFilePath = ConfigurationSoftware.SampleFilePath,
                    StiffnessInfos = ConfigurationSoftware.StiffnessInfos,
                },
                SelfLearningItems = ConfigInfoInstance.SelfLearningItems,
                ChannelCfgItems_en = ConfigInfoInstance.ChannelCfgItems_en,
                ParaGroupItems = ConfigInfoInstance.ParaGroupItems,
                MotorInfoList = ConfigInfoInstance.GetMotorInfoList(),
            };
        }

        /// <summary>
        /// The layout of Configuration.xml.
        /// </summary>
        [XmlRoot("Configuration")]
        public class ConfigurationFile
        {
            public SoftwareSettings Software { get; set; } = new SoftwareSettings();
            public List<SelfLearningInfo> SelfLearningItems { get; set; } = new List<SelfLearningInfo>();
            public List<ChannelInfo> ChannelCfgItems_en { get; set; } = new List<ChannelInfo>();
            public List<ParaGroupType> ParaGroupItems { get; set; } = new List<ParaGroupType>();
            public List<MotorInfo> MotorInfoList { get; set; } = new List<MotorInfo>();
        }

        public class SoftwareSettings
        {
            public string Language { get; set; } = "en-US";
            public string SampleFilePath { get; set; } = "";
            public List<StiffnessInfo> StiffnessInfos { get; set; } = new List<StiffnessInfo>();
        }
    }
}
