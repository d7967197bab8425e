// Stand-in for the FlexFramework.Excel workbook reader (namespace FlexFramework.Excel): reads an
// .xlsx workbook through the ExcelDataReader package; only what JDataInfoManager needs: a sheet by
// name, its rows, each cell's text.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using ExcelDataReader;

namespace FlexFramework.Excel
{
    public class WorkBook
    {
        private readonly Dictionary<string, WorkSheet> _sheets = new Dictionary<string, WorkSheet>();

        static WorkBook()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public WorkBook(byte[] bytes)
        {
            using var reader = ExcelReaderFactory.CreateReader(new MemoryStream(bytes));
            do
            {
                var sheet = new WorkSheet(reader.Name);
                while (reader.Read())
                {
                    var cells = new List<string>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        cells.Add(System.Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture) ?? "");
                    }
                    sheet.Rows.Add(cells);
                }
                _sheets[sheet.Name] = sheet;
            } while (reader.NextResult());
        }

        /// <summary>The sheet of that name, or null when the workbook has none.</summary>
        public WorkSheet this[string name] => _sheets.TryGetValue(name, out var sheet) ? sheet : null;
    }

    public class WorkSheet
    {
        public readonly string Name;
        /// <summary>Each row's cells as text, the first row first.</summary>
        public readonly List<List<string>> Rows = new List<List<string>>();

        public WorkSheet(string name) { Name = name; }
    }
}
