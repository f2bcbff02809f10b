/*
 * The program's parameter files: a list of objects written as plain CSV (the names keep the word
 * "Enc", the files are not encrypted). Line 1 holds the version text, line 2 the names of T's
 * public read/write properties, and each further line one object, fields in that order. Numbers
 * use the invariant culture; a field holding a comma, a quote or a line break is quoted with
 * doubled inner quotes. A property of another type is written with ToString and read back through
 * that type's constructor taking a string (e.g. GroupParaIndex "P10.01"). Reading matches columns
 * by name, skips names T does not have, and leaves properties with an empty field at their default; blank lines are skipped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace GaldeVik.GeneralService
{
    public static class CSVFileHelper
    {
        private static PropertyInfo[] CsvProperties(Type t)
        {
            return t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0).ToArray();
        }

        public static bool SaveCSVEncrpt<T>(string version, List<T> list, string filePath)
        {
            try
            {
                PropertyInfo[] props = CsvProperties(typeof(T));
                using (StreamWriter writer = new StreamWriter(filePath, false, Encoding.UTF8))
                {
                    writer.WriteLine(Quote(version ?? ""));
                    writer.WriteLine(string.Join(",", props.Select(p => Quote(p.Name))));
                    foreach (T item in list)
                    {
                        writer.WriteLine(string.Join(",", props.Select(p => Quote(ToText(p.GetValue(item, null))))));
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Log4NetWrapper.Instance.LogWarn("CSVFileHelper", "SaveCSVEncrpt", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns null for a file with no header line; a field that does not convert throws.
        /// </summary>
        public static List<T> OpenCSVEnc<T>(string filePath, ref string version) where T : new()
        {
            List<List<string>> rows = ReadRows(File.ReadAllText(filePath, Encoding.UTF8));
            if (rows.Count < 2)
            {
                return null;
            }
            version = rows[0].Count > 0 ? rows[0][0] : "";
            Dictionary<string, PropertyInfo> byName = CsvProperties(typeof(T)).ToDictionary(p => p.Name);
            PropertyInfo[] columns = rows[1].Select(n => byName.ContainsKey(n) ? byName[n] : null).ToArray();

            List<T> list = new List<T>();
            for (int r = 2; r < rows.Count; r++)
            {
                if (rows[r].Count == 1 && rows[r][0].Length == 0)
                {
                    continue;
                }
                object item = new T();
                for (int c = 0; c < columns.Length && c < rows[r].Count; c++)
                {
                    if (columns[c] != null && rows[r][c].Length > 0)
                    {
                        columns[c].SetValue(item, FromText(rows[r][c], columns[c].PropertyType), null);
                    }
                }
                list.Add((T)item);
            }
            return list;
        }

        private static string ToText(object value)
        {
            if (value == null)
            {
                return "";
            }
            IFormattable f = value as IFormattable;
            return f != null ? f.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }

        private static object FromText(string text, Type type)
        {
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            if (t == typeof(string))
            {
                return text;
            }
            if (t.IsEnum)
            {
                return Enum.Parse(t, text);
            }
            if (typeof(IConvertible).IsAssignableFrom(t))
            {
                return Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
            }
            return Activator.CreateInstance(t, text);
        }

        private static string Quote(string field)
        {
            if (field.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
            {
                return field;
            }
            return "\"" + field.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Splits CSV text into rows of fields; quoted fields may hold commas, quotes and line
        /// breaks. A blank line is a row of one empty field.
        /// </summary>
        private static List<List<string>> ReadRows(string text)
        {
            List<List<string>> rows = new List<List<string>>();
            List<string> row = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false, rowHasData = false;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (quoted)
                {
                    if (ch == '"' && i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else if (ch == '"') quoted = false;
                    else field.Append(ch);
                }
                else if (ch == '"') { quoted = true; rowHasData = true; }
                else if (ch == ',') { row.Add(field.ToString()); field.Clear(); rowHasData = true; }
                else if (ch == '\r' || ch == '\n')
                {
                    if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    row.Add(field.ToString());
                    rows.Add(row);
                    row = new List<string>(); field.Clear(); rowHasData = false;
                }
                else { field.Append(ch); rowHasData = true; }
            }
            if (rowHasData || field.Length > 0)
            {
                row.Add(field.ToString());
                rows.Add(row);
            }
            return rows;
        }
    }
}
