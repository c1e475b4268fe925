// Stand-in for the Csv package (not served): reads a stream line by line, the parsing itself done
// by CsvHelper.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;

namespace Csv
{
    public enum HeaderMode
    {
        HeaderPresent,
        HeaderAbsent
    }

    public class CsvOptions
    {
        public HeaderMode HeaderMode { get; set; } = HeaderMode.HeaderPresent;

        /// <summary>
        /// Makes a line whose column count differs from the first line's an error.
        /// </summary>
        public bool ValidateColumnCount { get; set; }
    }

    public interface ICsvLine
    {
        string[] Headers { get; }

        int ColumnCount { get; }

        string this[int index] { get; }
    }

    public static class CsvReader
    {
        /// <summary>
        /// Lazily yields the data lines; with a header line present, it is read first and given to
        /// every line as its Headers.
        /// </summary>
        public static IEnumerable<ICsvLine> ReadFromStream(Stream stream, CsvOptions options = null)
        {
            options = options ?? new CsvOptions();
            using (var parser = new CsvParser(new StreamReader(stream), new CsvConfiguration(CultureInfo.InvariantCulture) { HasHeaderRecord = false }))
            {
                string[] headers = null;
                if (options.HeaderMode == HeaderMode.HeaderPresent)
                {
                    if (!parser.Read())
                    {
                        yield break;
                    }
                    headers = parser.Record;
                }
                var expectedColumns = headers?.Length;
                var lineNumber = 0;
                while (parser.Read())
                {
                    var record = parser.Record;
                    lineNumber++;
                    expectedColumns = expectedColumns ?? record.Length;
                    if (options.ValidateColumnCount && record.Length != expectedColumns)
                    {
                        throw new InvalidDataException($"Line {lineNumber} has {record.Length} columns, expected {expectedColumns}");
                    }
                    yield return new Line(headers, record);
                }
            }
        }

        class Line : ICsvLine
        {
            readonly string[] _values;

            public Line(string[] headers, string[] values)
            {
                Headers = headers;
                _values = values;
            }

            public string[] Headers { get; }

            public int ColumnCount => _values.Length;

            public string this[int index] => _values[index];
        }
    }
}
