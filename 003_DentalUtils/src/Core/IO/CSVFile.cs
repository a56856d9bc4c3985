/*
 * Parses a list of text lines as a table: the first line gives the header names and each later
 * line becomes a CSVFileRow checked against them. Columns can then be read across all rows by
 * header name or one-based column number. A row whose value count differs from the header count
 * makes the constructor throw, so a CSVFile either holds every row or is not created. An empty
 * list gives no headers and no rows; a single line gives headers only.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dental.Utils.Core.IO
{
    public class CSVFile
    {
        private List<string> _headers = new();
        private List<CSVFileRow> _rows = new();

        public List<string> Headers => _headers;
        public List<CSVFileRow> Rows => _rows;

        public CSVFile(List<string> content)
        {
            Parse(content);
        }

        private void Parse(List<string> content)
        {
            if (content.Count > 0)
            {
                // Headers use the same semicolon-or-tab split as rows, so both counts are measured
                // the same way.
                var headers = content[0].Split(';', '\t');              
                _headers.AddRange(headers);                
            }

            if (content.Count > 1)
            {
                for (int l = 1; l < content.Count; l++)
                {
                    Rows.Add(new CSVFileRow(content[l], _headers, l+1));
                }                               
            }
            
            return;
        }

        public string[] GetColumnValues(string columnName)
        {           
            List<string> values = new();

            foreach (var row in Rows)
            {
                // Every row holds a cell for each header, so a known name returns one value per
                // row and an unknown name returns an empty array.
                string? cellValue = row.Cells.FirstOrDefault(x => x.Header == columnName)?.Value;
                if (cellValue != null)
                {
                    values.Add(cellValue);
                }
            }

            return values.ToArray();
        }

        public string[] GetColumnValues(int columnIndex)
        {
            List<string> values = new();

            foreach (var row in Rows)
            {
                // columnIndex is one-based; 0 or a number past the last column gives an empty
                // array.
                string? cellValue = row.Cells.FirstOrDefault(x => x.Column == columnIndex)?.Value;
                if (cellValue != null)
                {
                    values.Add(cellValue);
                }
            }

            return values.ToArray();
        }
    }
}
