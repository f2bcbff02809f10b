/*
 * Reads one sheet of an Excel workbook (.xls or .xlsx) into a DataTable through ExcelDataReader.
 * With header set, the sheet's first row names the columns and is not a data row; otherwise the
 * columns are named Column0, Column1, ... Every cell is kept as it was read (text, number or
 * empty), so callers index rows by column position and call ToString.
 */
using System;
using System.Data;
using System.IO;
using ExcelDataReader;

namespace GaldeVik.GeneralService
{
    public class FileExcelHelper : IDisposable
    {
        private FileStream stream;
        private IExcelDataReader reader;

        public FileExcelHelper(string filePath)
        {
            stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            reader = ExcelReaderFactory.CreateReader(stream);
        }

        /// <summary>
        /// Throws ArgumentException when the workbook has no sheet of that name.
        /// </summary>
        public DataTable ExcelToDataTable(string sheetName, bool isFirstRowColumn)
        {
            reader.Reset();
            do
            {
                if (reader.Name == sheetName)
                {
                    return ReadSheet(isFirstRowColumn);
                }
            } while (reader.NextResult());
            throw new ArgumentException("Sheet " + sheetName + " not found");
        }

        private DataTable ReadSheet(bool isFirstRowColumn)
        {
            DataTable table = new DataTable(reader.Name);
            bool first = true;
            while (reader.Read())
            {
                // The widest row so far sets the column count; short rows leave the rest empty.
                while (table.Columns.Count < reader.FieldCount)
                {
                    table.Columns.Add("Column" + table.Columns.Count, typeof(object));
                }
                if (first && isFirstRowColumn)
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        object name = reader.GetValue(i);
                        if (name != null && !table.Columns.Contains(name.ToString()))
                        {
                            table.Columns[i].ColumnName = name.ToString();
                        }
                    }
                    first = false;
                    continue;
                }
                first = false;
                DataRow row = table.NewRow();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    row[i] = reader.GetValue(i) ?? DBNull.Value;
                }
                table.Rows.Add(row);
            }
            return table;
        }

        public void Dispose()
        {
            reader?.Dispose();
            stream?.Dispose();
            reader = null;
            stream = null;
        }
    }
}
