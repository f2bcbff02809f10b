using System;
using System.Data;
using System.IO;
using GaldeVik.GeneralService;
using Xunit;

namespace GaldeVik.Tests
{
    // The alarm table load as ErrorControl does it: sheet "Fault" with a header row, columns 1-4
    // code, name, cause and handling, one row per alarm number.
    public class AlarmTableTests
    {
        // .NET Framework has code page 1252, which ExcelDataReader asks for; .NET here needs it added.
        public AlarmTableTests()
        {
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        }

        [Fact]
        public void ShippedFaultWorkbookLoads()
        {
            using (FileExcelHelper book = new FileExcelHelper(Path.Combine(AppContext.BaseDirectory, "MonitorData", "Fault.xlsx")))
            {
                DataTable sheet = book.ExcelToDataTable("Fault", true);

                Assert.Equal(256, sheet.Rows.Count);
                Assert.True(sheet.Columns.Count >= 5);
                DataRow row = sheet.Rows[3];
                Assert.Equal("Er003", row[1].ToString());
                Assert.Equal("Fault 3", row[2].ToString());
                Assert.NotEqual("", row[4].ToString());
            }
        }
    }
}
