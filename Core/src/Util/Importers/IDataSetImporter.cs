using System;
using System.Collections.Generic;
using Core.Documents;
using Core.View_Models.Data_Set;

namespace Core.Util.Importers
{
    /// <summary>
    /// Reads cards from a file of another program; found by its DataSetImporterAttribute.
    /// </summary>
    public interface IDataSetImporter : IDisposable
    {
        /// <summary>
        /// The parts of the file that hold separate tables, such as a workbook's sheets.
        /// </summary>
        List<string> GetSubsections(string filepath);

        List<FieldImporterViewModel> LoadHeaders(string filepath, string subsection, bool useHeaderRow);

        List<CardData> LoadCards(string filepath, string subsection, bool useHeaderRow, List<FieldImporterViewModel> fields);
    }
}
