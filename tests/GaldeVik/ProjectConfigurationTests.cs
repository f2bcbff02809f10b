using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using GaldeVik.GeneralService;
using GaldeVik.Protocol;
using Xunit;

namespace GaldeVik.Tests
{
    // A new project read from the drive saves ConfigureFiles\Configuration.xml with the drive's scope
    // channels and self-learning items, in the layout the program reads its configuration from.
    public class ProjectConfigurationTests
    {
        [Fact]
        public void SavedConfigurationReadsBackWithTheDriveItems()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            var channels = new List<ChannelInfo> { new ChannelInfo { Index = 3, byteWidth = 4, DotCnt = 1, DotDive = 2, Comment = "speed" } };
            var items = new List<SelfLearningInfo> { new SelfLearningInfo { Index = 7, Comment = "inertia" } };
            try
            {
                ConfigurationProcess.SaveXmlFile(path, channels, items);
                var back = XmlHelper.XmlDeserializeFromFile<ConfigurationProcess.ConfigurationFile>(path, Encoding.UTF8);

                Assert.Equal(channels, back.ChannelCfgItems_en);
                Assert.Equal(items, back.SelfLearningItems);
                Assert.Equal(ConfigurationProcess.ConfigurationSoftware.Language, back.Software.Language);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
