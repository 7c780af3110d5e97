using System.Data;
using System.Text;

namespace lanbenia.techbase.filesystem
{
    public static class CsvReader
    {
        /// <summary>
        /// Opens a csv file and returns a Datatable with the contents in rows and a list of errors that might have occurred while reading the file.
        /// </summary> 
        /// <param name="filename">The name of the file.</param>
        /// <param name="separatorChar">The character that separates the content in the csv file.</param>
        /// <param name="errors">IList to return errors and warnings while reading.</param>
        /// <param name="withHeader">Optional boolean parameter, default is true. If false, the first row is not interpreted as the table header.</param>
        /// <returns> A DataTable with the csv contents.</returns>
        public static DataTable LoadCsvFileToDatatable(string filename, string separatorChar, out List<string> errors, bool withHeader = true)
        {
            errors = new List<string>();

            DataTable csvData = new DataTable();
            // On .NET, Encoding.Default is UTF-8.
            using (StreamReader sr = new StreamReader(filename, Encoding.Default))
            {
                int lineNumber = 0;
                while (sr.Peek() >= 0)
                {
                    try
                    {
                        string? line = sr.ReadLine();
                        if(string.IsNullOrEmpty(line))
                            continue;

                        // A plain split with no quoting: a separator inside quotes still splits
                        // the field.
                        var values = line.Split(new string[] { separatorChar }, StringSplitOptions.None).ToList();
                        CreateRow(csvData, values, lineNumber, withHeader);
                    }
                    catch (Exception ex)
                    {
                        // A failing line is skipped with its message recorded; its line number
                        // still counts.
                        errors.Add(ex.Message);                        
                    }
                    ++lineNumber;
                }
                return csvData;
            }
        }

        public static DataTable LoadCsvStringToDatatable(string content, string separatorChar, out List<string> errors, bool withHeader = true)
        {
            errors = new List<string>();

            DataTable csvData = new DataTable();
            // Splits only on Environment.NewLine, so text with other line endings stays one line.
            var lines = content.Split(Environment.NewLine);
            int lineNumber = 0;

            foreach(var line in lines)
            {
                try
                {
                    if (string.IsNullOrEmpty(line))
                        continue;

                    var values = line.Split(new string[] { separatorChar }, StringSplitOptions.None).ToList();
                    CreateRow(csvData, values, lineNumber, withHeader);
                }
                catch (Exception ex)
                {
                    errors.Add(ex.Message);
                }
                ++lineNumber;
            }
            return csvData;
        }

        private static void CreateRow(DataTable table, List<string> values, int linenumber, bool withHeader)
        {
			if (linenumber == 0 && !withHeader)
				for (int c = 0; c < values.Count; c++)
					table.Columns.Add();
			DataRow dRow = table.NewRow();
			for (int i = 0; i < values.Count; i++)
			{
				string value = values[i];
				if (linenumber == 0 & withHeader)
				{

					// The header becomes string columns; a duplicate name throws.
					table.Columns.Add(value, typeof(string));
				}
				else
				{
					// More values than columns throws; fewer leave the rest as DBNull.
					dRow[table.Columns[i]] = value;
				}
			}
			if (linenumber > 0 || !withHeader)
				table.Rows.Add(dRow);
		}

        public static List<T> LoadCsvFile<T>(string filename, string separatorChar, out List<string> errors)
        {
            var table = LoadCsvFileToDatatable(filename, separatorChar, out errors);
            return ConvertDataTableToList<T>(table);
		}

		public static List<T> LoadCsvString<T>(string content, string separatorChar, out List<string> errors)
		{
			var table = LoadCsvStringToDatatable(content, separatorChar, out errors);
			return ConvertDataTableToList<T>(table);
		}

		private static List<T> ConvertDataTableToList<T>(DataTable dt)
        {
            var list = new List<T>();

            foreach (System.Data.DataRow row in dt.Rows)
            {
                // T needs a parameterless constructor. Cells are strings, a missing one null, so a
                // present cell for a property of another type makes SetValue throw.
                var item = Activator.CreateInstance<T>()!;
                foreach (var prop in item.GetType().GetProperties())
                {
                    if (dt.Columns.Contains(prop.Name))
                    {
                        item.GetType().GetProperty(prop.Name).SetValue(item, row[prop.Name] is DBNull ? null : row[prop.Name]);
                    }
                }
                list.Add(item);
            }

            return list;

        }

	}
}
