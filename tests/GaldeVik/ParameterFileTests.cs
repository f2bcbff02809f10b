/*
 * Round-trips parameter rows through CSVFileHelper's encrypted CSV save and load, then loads the
 * standard parameter file shipped with the program. The version string given to SaveCSVEncrpt
 * comes back through the ref argument of OpenCSVEnc, and the rows come back as the caller's type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GaldeVik.GeneralService;
using GaldeVik.Protocol;
using Xunit;

namespace GaldeVik.Tests
{
    // The parameter file job as ParaFileCtrl runs it: SaveCSVEncrpt(version, list, path), then
    // OpenCSVEnc(path, ref version). ParaRow carries the ParaDef properties the job relies on.
    public class ParameterFileTests
    {
        /// <summary>
        /// Holds just the properties the save and load must keep. savedValue is never set, so the
        /// round trip can check that a null property reads back as null.
        /// </summary>
        public class ParaRow
        {
            public GroupParaIndex ParaIndex { get; set; }
            public string ParaName { get; set; }
            public double MAX { get; set; }
            public int DotDividedBits { get; set; }
            public string ParaValue { get; set; }
            public bool ReadOnly { get; set; }
            public string savedValue { get; set; }
            public int subCommentMode { get; set; }
        }

        [Fact]
        public void SavedParametersReadBackUnchanged()
        {
            // The first value holds quotes and a comma, so it passes only if the CSV writer
            // escapes them and the reader undoes it.
            var list = new List<ParaRow>
            {
                new ParaRow { ParaIndex = new GroupParaIndex("P10.01"), ParaName = "Motor brand", MAX = 12.5, DotDividedBits = 1,
                              ParaValue = "1: \"A\", B", ReadOnly = true, subCommentMode = 1 },
                new ParaRow { ParaIndex = new GroupParaIndex("P60.01"), ParaName = "Position gain", ParaValue = "48.0" },
            };
            // A GUID name keeps parallel runs apart, and the finally block deletes the file even
            // when an assertion fails.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            try
            {
                Assert.True(CSVFileHelper.SaveCSVEncrpt("V1.2.3", list, path));
                string version = "";
                List<ParaRow> back = CSVFileHelper.OpenCSVEnc<ParaRow>(path, ref version);

                Assert.Equal("V1.2.3", version);
                Assert.Equal(2, back.Count);
                // Here "P10.01" reads back as group 0x10 and index 0x1001, so the group fills the
                // high byte of the index.
                Assert.Equal(0x1001, back[0].ParaIndex.paraInd);
                Assert.Equal(0x10, back[0].ParaIndex.groupInd);
                Assert.Equal("1: \"A\", B", back[0].ParaValue);
                Assert.Equal(12.5, back[0].MAX);
                Assert.True(back[0].ReadOnly);
                Assert.Null(back[0].savedValue);
                // The second row leaves MAX, DotDividedBits and ReadOnly at their defaults, so
                // only its index text and value are checked.
                Assert.Equal("P60.01", back[1].ParaIndex.ParaIndexStr);
                Assert.Equal("48.0", back[1].ParaValue);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ShippedStandardParameterFileLoads()
        {
            string version = "";
            // StdPara.csv must sit under MonitorData in the test output directory, or this load
            // fails the test.
            var list = CSVFileHelper.OpenCSVEnc<ParaRow>(Path.Combine(AppContext.BaseDirectory, "MonitorData", "StdPara.csv"), ref version);

            Assert.Equal("V1.0.0", version);
            // Only checks that one known row exists, with its subCommentMode kept.
            Assert.Contains(list, p => p.ParaIndex.paraInd == 0x1001 && p.subCommentMode == 1);
        }
    }
}
