/*
 * A csv table whose first line holds the column names (e.g. the language sheet:
 * "languageId;en;de;..."). Every further line is a row; GetString reads a cell by column name and
 * row index, Rows counts the rows. Cells are split at the separator as they are (no quoting).
 */
using System;
using System.Collections.Generic;

namespace PelnoLor.Container
{
    public class CSVSheet
    {
        private readonly Dictionary<string, int> columns;
        private readonly List<string[]> rows = new List<string[]>();

        /// <param name="caseSensitive">Whether column names must match in case.</param>
        /// <param name="raw">The whole csv text.</param>
        /// <param name="separator">Separator between the cells of a line.</param>
        /// <param name="lineBreak">Separator between the lines.</param>
        public CSVSheet(bool caseSensitive, string raw, char separator, char lineBreak)
        {
            columns = new Dictionary<string, int>(caseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase);

            string[] lines = raw.Split(lineBreak);
            string[] header = lines[0].Split(separator);
            for (int i = 0; i < header.Length; i++)
            {
                if (!columns.ContainsKey(header[i]))
                {
                    columns.Add(header[i], i);
                }
            }

            for (int i = 1; i < lines.Length; i++)
            {
                // The text usually ends with a line break, which leaves no row behind.
                if (lines[i].Length == 0)
                {
                    continue;
                }

                rows.Add(lines[i].Split(separator));
            }
        }

        public int Rows
        {
            get { return rows.Count; }
        }

        /// <summary>
        /// The cell of the given column in the given row; a row that ends before the column gives
        /// an empty string.
        /// </summary>
        public string GetString(string column, int row)
        {
            int index;
            if (!columns.TryGetValue(column, out index))
            {
                throw new KeyNotFoundException("Unable to find column '" + column + "'!");
            }

            string[] cells = rows[row];
            return index < cells.Length ? cells[index] : string.Empty;
        }
    }
}
