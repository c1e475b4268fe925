/*
 * Imports data sets from Excel workbooks through Excel COM interop: it lists a workbook's
 * worksheet names, builds field definitions from one sheet's used columns, and turns each of that
 * sheet's rows into a card. One Excel application instance lives as long as the importer and
 * serves every call. Each method opens the workbook read-only, reads it, closes it without saving
 * and releases the COM objects it holds. LoadCards indexes its field list by column, so it expects
 * the list LoadHeaders builds for the same sheet and header setting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Core.Documents;
using Core.Util;
using Core.Util.Importers;
using Core.View_Models.Data_Set;
using Splat;
using DataSetImportHelpers = Core.Util.Importers.DataSetImportHelpers;
using Excel = Microsoft.Office.Interop.Excel;

namespace CardEditor.Util.Importers
{
    [DataSetImporter(".xls", ".xlsx")]
    public class ExcelDataSetImporter : IDataSetImporter
    {
        /// <summary>
        /// Started once when the importer is constructed and reused by every method until Dispose
        /// quits it.
        /// </summary>
        private readonly Excel.Application _xlApp = new Excel.Application();

        public List<string> GetSubsections(string filepath)
        {
            var subsections = new List<string>();
            // The third argument opens the workbook read-only, so the Close(false) below never
            // writes to the file.
            var xlWorkbook = _xlApp.Workbooks.Open(filepath, Type.Missing, true, Local: true);
            var worksheets = xlWorkbook.Worksheets.OfType<Excel.Worksheet>();
            // Sheet names are added in workbook order, and each worksheet proxy is released as
            // soon as its name is read.
            for (var i = 0; i < worksheets.Count(); i++)
            {
                var xlWorksheet = worksheets.ElementAt(i);
                subsections.Add(xlWorksheet.Name);
                Marshal.ReleaseComObject(xlWorksheet);
            }

            xlWorkbook.Close(false);
            Marshal.ReleaseComObject(xlWorkbook);
            return subsections;
        }

        public List<FieldImporterViewModel> LoadHeaders(string filepath, string subsection, bool useHeaderRow)
        {
            var fieldsToReturn = new List<FieldImporterViewModel>();
            var fileService = Splat.Locator.Current.GetService<IFileSystem>();
            // A missing file gives an empty list instead of an exception.
            if (!fileService.Exists(filepath))
            {
                return fieldsToReturn;
            }

            var xlWorkbook = _xlApp.Workbooks.Open(filepath, Type.Missing, true, Local: true);
            // First throws if no worksheet has this name, so subsection must be one of the names
            // GetSubsections returns.
            var xlWorksheet = xlWorkbook.Worksheets
                .OfType<Excel.Worksheet>()
                .First(xlws => xlws.Name == subsection);
            var xlRange = xlWorksheet.UsedRange;
            // There is one field per used column, with columns counted from 1 as Excel numbers
            // them.
            for (var col = 1; col <= xlRange.Columns.Count; col++)
            {
                string key;
                FieldType fieldType;
                if (useHeaderRow)
                {
                    key = (xlWorksheet.Cells[1, col].Value2)?.ToString();
                    if (string.IsNullOrEmpty(key))
                    {
                        // A blank header falls back to a name built from the column number, so an
                        // empty header in column 3 becomes "Field3".
                        key = $"Field{col}";
                    }

                    // The type is guessed from the first data row under the header; a blank cell
                    // there is empty text.
                    fieldType = DataSetImportHelpers.GetFieldTypeFromData((xlWorksheet.Cells[2, col].Value2)?.ToString() ?? string.Empty);
                }
                else
                {
                    // With no header row, row 1 is data: every key is generated and the type is
                    // guessed from that row.
                    key = $"Field{col}";
                    fieldType = DataSetImportHelpers.GetFieldTypeFromData((xlWorksheet.Cells[1, col].Value2)?.ToString() ?? string.Empty);
                }

                fieldsToReturn.Add(new FieldImporterViewModel()
                {
                    Key = key, 
                    FieldType = fieldType
                });
            }

            Marshal.ReleaseComObject(xlWorksheet);
            xlWorkbook.Close(false);
            Marshal.ReleaseComObject(xlWorkbook);
            return fieldsToReturn;
        }

        public List<CardData> LoadCards(string filepath, string subsection, bool useHeaderRow, List<FieldImporterViewModel> fields)
        {
            var cardDataToReturn = new List<CardData>();
            var fileService = Splat.Locator.Current.GetService<IFileSystem>();
            if (!fileService.Exists(filepath))
            {
                return cardDataToReturn;
            }

            var fileName = Path.GetFileNameWithoutExtension(filepath);
            var xlWorkbook = _xlApp.Workbooks.Open(filepath, Type.Missing, true, Local: true);
            var xlWorksheet = xlWorkbook.Worksheets
                .OfType<Excel.Worksheet>()
                .First(xlws => xlws.Name == subsection);
            var xlRange = xlWorksheet.UsedRange;
            var i = 1;
            // Skips the header row so that it is not imported as a card.
            var startingRow = useHeaderRow ? 2 : 1;
            for (var row = startingRow; row <= xlRange.Rows.Count; row++)
            {
                // The default id is the file name plus a three-digit count of data rows, not sheet
                // rows: the third card read from "cards.xlsx" gets "cards003".
                var card = new CardData()
                {
                    Id = $"{fileName}{i:D3}"
                };
                for (var col = 1; col <= xlRange.Columns.Count; col++)
                {
                    // fields[col - 1] maps column col to its field, so the list needs an entry for
                    // every used column.
                    if (!fields[col - 1].Include)
                    {
                        continue;
                    }

                    if (fields[col -1].IsId)
                    {
                        // An id column replaces the generated id, and a blank cell gives an empty
                        // id; if several fields are marked as the id, the rightmost one wins.
                        card.Id = (xlWorksheet.Cells[row, col].Value2)?.ToString() ?? string.Empty;
                    }
                    else
                    {
                        card.Fields.Add(new CardField()
                        {
                            Key = fields[col -1].Key, 
                            Value = (xlWorksheet.Cells[row, col].Value2)?.ToString() ?? string.Empty
                        });
                    }
                }
                cardDataToReturn.Add(card);
                i++;
            }

            Marshal.ReleaseComObject(xlWorksheet);
            xlWorkbook.Close(false);
            Marshal.ReleaseComObject(xlWorkbook);
            return cardDataToReturn;
        }

        public void Dispose()
        {
            // Quits and releases the Excel instance shared by all calls; the importer must not be
            // used after this.
            _xlApp.Quit();
            Marshal.ReleaseComObject(_xlApp);
        }
    }
}
