/*
 * Reads CSV files as data sets and is registered for the .csv extension through its attribute.
 * LoadHeaders reads only the first record and produces one field per column. Each field is named
 * from the header row or as Field plus its column index, with a type guessed from that record's
 * value. LoadCards then reads every record into a card, using the field list to choose which
 * columns are kept and which one supplies the Id. Both methods return an empty list when the file
 * does not exist.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core.Documents;
using Core.View_Models.Data_Set;
using Csv;
using Splat;

namespace Core.Util.Importers
{
    [DataSetImporter(".csv")]
    internal class CsvDataSetImporter : IDataSetImporter
    {
        /// <summary>
        /// CSV files have no subsections, so the list is always empty.
        /// </summary>
        public List<string> GetSubsections(string filepath)
        {
            return new List<string>();
        }

        public List<FieldImporterViewModel> LoadHeaders(string filepath, string subsection, bool useHeaderRow)
        {
            var headers = new List<FieldImporterViewModel>();
            var fileSystem = Splat.Locator.Current.GetService<IFileSystem>();
            // A missing file gives an empty list rather than an exception.
            if (!fileSystem.Exists(filepath))
            {
                return headers;
            }

            Stream fileStream = null;
            try
            {
                fileStream = fileSystem.ReadLocalFile(filepath);
                var csvOptions = new CsvOptions
                {
                    HeaderMode = useHeaderRow ? HeaderMode.HeaderPresent : HeaderMode.HeaderAbsent,
                    ValidateColumnCount = true
                };
                // Only the first record is read. When a header row is present, this is the first
                // data row, and its values also drive the type guess below.
                var csvLine = CsvReader.ReadFromStream(fileStream, csvOptions).FirstOrDefault();
                // A file with no records gives no fields.
                if (csvLine == null)
                {
                    return headers;

                }
                
                for (var col = 0; col < csvLine.ColumnCount; ++col)
                {
                    string header;
                    if (useHeaderRow)
                    {
                        header = csvLine.Headers[col];
                        // A blank header cell gets the same name as a headerless column; for
                        // example, the third column becomes Field2.
                        if (string.IsNullOrEmpty(header))
                        {
                            header = $"Field{col}";
                        }
                    }
                    else
                    {
                        header = $"Field{col}";
                    }
                    headers.Add( new FieldImporterViewModel
                    {
                        Key = header
                    });
                }

                // Types are set in a second pass. Because headers holds exactly one entry per
                // column, the indices line up.
                for (var col = 0; col < csvLine.ColumnCount; ++col)
                {
                    headers[col].FieldType = DataSetImportHelpers.GetFieldTypeFromData( csvLine[col] );
                }

                return headers;
            }
            finally
            {
                // Disposing in the finally block closes the stream on early returns and on
                // exceptions alike.
                fileStream?.Dispose();
            }
        }

        public List<CardData> LoadCards(string filepath, string subsection, bool useHeaderRow, List<FieldImporterViewModel> fields)
        {
            var cards = new List<CardData>();
            var fileSystem = Splat.Locator.Current.GetService<IFileSystem>();
            if (!fileSystem.Exists(filepath))
            {
                return cards;
            }

            var fileName = Path.GetFileNameWithoutExtension(filepath);
            Stream fileStream = null;
            try
            {
                fileStream = fileSystem.ReadLocalFile(filepath);
                var csvOptions = new CsvOptions
                {
                    HeaderMode = useHeaderRow ? HeaderMode.HeaderPresent : HeaderMode.HeaderAbsent,
                    ValidateColumnCount = true
                };

                var csvLines = CsvReader.ReadFromStream(fileStream, csvOptions);
                // The index starts at 1 and forms a default Id padded to three digits. For
                // example, the second row of cards.csv gets cards002, and the thousandth gets
                // cards1000.
                var index = 1;
                foreach (var csvLine in csvLines)
                {
                    var card = new CardData
                    {
                        Id = $"{fileName}{index:D3}"
                    };
                    // Columns index into fields by position, so fields needs at least as many
                    // entries as the row has columns.
                    for (var col = 0; col < csvLine.ColumnCount; ++col)
                    {
                        if (!fields[col].Include)
                        {
                            continue;
                        }
                        // An Id column overrides the default Id. If several columns are marked as
                        // Id, the last one wins.
                        if (fields[col].IsId)
                        {
                            card.Id = csvLine[col];
                        }
                        else
                        {
                            card.Fields.Add(new CardField
                            {
                                Key = fields[col].Key,
                                Value = csvLine[col]
                            });
                        }
                    }
                    cards.Add(card);
                    ++index;
                }
                return cards;
            }
            finally
            {
                fileStream?.Dispose();
            }
        }

        /// <summary>
        /// There is nothing to release here, because each load opens and closes its own stream.
        /// </summary>
        public void Dispose() { }
    }
}
