/*
 * Feeds CSVFile in-memory lists of text lines and checks how they become headers and rows. The
 * first entry holds the headers and each later entry becomes one row. Columns and cells can be
 * looked up by header name or by index. A row whose field count differs from the headers is
 * rejected, and an empty list yields nothing.
 */
using System;
using System.Collections.Generic;
using Dental.Utils.Core.IO;
using Xunit;

namespace Dental.Tests.DentalUtils
{
    public class CsvTests
    {
        [Fact]
        public void CsvTextIsReadIntoHeadersRowsAndColumns()
        {
            // As the program reads a CSV file: one entry per line, the first holding the headers.
            var csv = new CSVFile(new List<string> { "Article;Price\tTooth", "Crown;120;11", "Bridge;300;" });

            Assert.Equal(new[] { "Article", "Price", "Tooth" }, csv.Headers);
            Assert.Equal(2, csv.Rows.Count);
            Assert.Equal(new[] { "120", "300" }, csv.GetColumnValues("Price"));
            Assert.Equal(new[] { "Crown", "Bridge" }, csv.GetColumnValues(1));
            Assert.Equal("11", csv.Rows[0]["Tooth"]);
            Assert.Equal(string.Empty, csv.Rows[1][3]);
            // A header that does not exist gives null, not an exception.
            Assert.Null(csv.Rows[1]["Missing"]);
            Assert.Equal(3, csv.Rows[1].LineNumber);
        }

        [Fact]
        public void RowWithAnotherNumberOfFieldsIsRejectedWithItsLine()
        {
            // The third line has one field against two headers, and the message must name that
            // line.
            var e = Assert.Throws<ArgumentException>(() => new CSVFile(new List<string> { "A;B", "1;2", "3" }));
            Assert.Contains("line 3", e.Message);
        }

        [Fact]
        public void EmptyTextGivesNoHeadersAndNoRows()
        {
            var csv = new CSVFile(new List<string>());
            Assert.Empty(csv.Headers);
            Assert.Empty(csv.Rows);
        }
    }
}
