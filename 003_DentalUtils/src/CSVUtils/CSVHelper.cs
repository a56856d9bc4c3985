/*
 * Detects a CSV file's column separator and turns delimited text into rows of cells.
 * ImportSeparatorImplAsync reads a file and takes its first line, then asks CsvGetColumnSeparator
 * for the separator. It can let the caller check the data and then has the user confirm. Any
 * failure or refusal shows a message or ends with the default char '\0'. CSVSplit parses the file
 * with TextFieldParser, honouring quoted fields, and returns null rather than throwing when the
 * file can't be read or fails the cell and row limits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Dental.Utils.Core;
using Dental.Utils.Core.IO;
using Dental.Utils.Popups;
using Microsoft.VisualBasic.FileIO;

namespace Dental.Utils.CSVUtils;

public class CSVHelper
{
    /// <summary>
    /// Expects a single line of text, normally the header, in which exactly one of the four
    /// candidates may appear, so "a;b;c" gives ';' while "a;b,c" throws.
    /// </summary>
    public static char CsvGetColumnSeparator(string csv)
    {
        var separators = new List<string>
            { ";", ",", "\t", "|" };
        var decimalSeparator = "";
        var found = false;

        // Windows set an SEP - overlaps other seps
        if (csv.Contains("sep=", StringComparison.OrdinalIgnoreCase))
            return csv.Last();

        foreach (var separator in separators)
            if (csv.Contains(separator))
            {
                decimalSeparator = separator;
                if (found)
                    throw new Exception("Found too many CSV column separators!");
                found = true;
            }

        if (!found) throw new Exception("Couldn´t find CSV column separator!");

        return decimalSeparator[0];
    }

    public static async Task<char> ImportSeparatorImplAsync(
        LTSFile file,
        string messageTitle,
        Func<List<string>, char, Task<bool>> withCheckData = null)
    {
        var firstLine = "";
        char separator = default;
        var text = "";
        List<string> lines = null;

        // Read and split failures, including an empty file where First throws, end in a message
        // and '\0'.
        try
        {
            text = await DataStorage.ReadTextFileAsync(file);
            lines = text.SplitToLines();
            firstLine = lines.First();
        }
        catch
        {
            await MessageBox.ShowOkAsync(Resources.GetString(messageTitle),
                Resources.GetString("Message_Pricelist_ImportFailedReadFile", file.Name));
            return separator;
        }

        try
        {
            separator = CsvGetColumnSeparator(firstLine);
        }
        catch
        {
            await MessageBox.ShowOkAsync(Resources.GetString(messageTitle),
                Resources.GetString("Message_Pricelist_ImportFailed", firstLine));
            return default;
        }

        // The check callback gets all lines, header included, and can cancel the import by
        // returning false.
        if (withCheckData != null && !await withCheckData(lines, separator)) return default;

        if (await MessageBox.ShowYesNoAsync(Resources.GetString(messageTitle),
                Resources.GetString("Message_Pricelist_Import", separator, firstLine)) == EDialogResult.No)
            return default;
        return separator;
    }

    public static List<string[]> CSVSplit(LTSFile file,
        int minCells, int minRows, bool checkEqualCells = true, char delimiter = default)
    {
        var entries = new List<string[]>();

        try
        {
            if (file == null)
                return null;

            using (var parser = new TextFieldParser(file.Path))
            {
                parser.TextFieldType = FieldType.Delimited;
                // Without an explicit delimiter both ';' and tab split fields, so a
                // comma-separated file stays one cell per line.
                parser.SetDelimiters(delimiter != default ? [delimiter.ToString()] : [";", "\t"]);
                parser.HasFieldsEnclosedInQuotes = true;

                while (!parser.EndOfData)
                {
                    var fields = parser.ReadFields();

                    // Rows shorter than minCells are skipped silently, so they count neither
                    // toward minRows nor in the equal-length check.
                    if (fields != null && fields.Length >= minCells)
                    {
                        // Each kept row must match the first kept row's length, otherwise the
                        // whole parse is rejected with null.
                        if (checkEqualCells)
                            if (entries.Count > 0 && entries[0].Length != fields.Length)
                                return null;

                        // A "sep=" line is dropped so it neither becomes data nor fixes the row
                        // length.
                        if (!fields.First().Trim().StartsWith("sep=", StringComparison.OrdinalIgnoreCase))
                            entries.Add(fields);
                    }
                }
            }

            // Checked after filtering, so minRows counts data rows only.
            if (entries.Count < minRows) return null;
        }
        catch (Exception ex)
        {
            RunningLog.Instance.WriteLine($"CSVSplit - Error: {ex}");
            return null;
        }

        return entries;
    }
}
