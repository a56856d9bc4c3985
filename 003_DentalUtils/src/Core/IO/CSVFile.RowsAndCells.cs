/*
 * Splits one delimited text line into cells, each pairing a header name with its value and a
 * one-based column number. A row throws when its value count differs from the header count, and
 * cells are then read by number or header.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dental.Utils.Core.IO
{
    public class CSVFileCell
    {
        public string? Header { get; set; }
        public string? Value { get; set; }
        public int Column { get; set; }

        public override string ToString()
        {
            return $"Header: {Header}, Value: {Value}";
        }
    }

    public class CSVFileRow
    {
        private List<CSVFileCell> _cells = new();

        public List<CSVFileCell> Cells => _cells;

        /// <summary>
        /// Lookup is by one-based column number, so row[1] is the first value; a number with no
        /// matching cell returns null.
        /// </summary>
        public string? this[int i]
        {
            get => Cells.FirstOrDefault(x => x.Column == i)?.Value;
        }
        /// <summary>
        /// Header matching is exact and case-sensitive; if two headers share a name, the first cell
        /// wins.
        /// </summary>
        public string? this[string columnName]
        {
            get => Cells.FirstOrDefault(x => x.Header == columnName)?.Value;
        }

        public int LineNumber { get; set; }

        public CSVFileRow(string content, List<string> headers, int lineNumber)
        {
            LineNumber = lineNumber;
            Parse(content, headers, LineNumber);
        }

        private void Parse(string content, List<string> headers, int lineNumber)
        {
            // Semicolon and tab both act as separators and quotes are not handled, so a value
            // containing either character yields extra fields and fails the count check below.
            var values = content.Split(';', '\t');
            if (values.Length != headers.Count)
            {
                throw new ArgumentException($"Number of headers is not equal to the number of values in line {lineNumber}");
            }
            else
            {
                int i = 0;
                foreach (var header in headers)
                {
                    // Column is i + 1, so the first header maps to column 1, matching the indexer
                    // above.
                    Cells.Add(new CSVFileCell() { Header = header, Value = values[i], Column = i + 1 });
                    i++;
                }

            }
        }            
    }
}
