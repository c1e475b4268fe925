// Stand-in for Microsoft Excel's interop types, Excel being a host program that is not rebuilt:
// the types and members the Excel importer calls. It behaves as a machine without Excel, where
// starting the Application fails.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Application()
        {
            throw new NotSupportedException("Microsoft Excel is not installed, so workbooks cannot be read");
        }

        public Workbooks Workbooks { get; }

        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Local = null) => null;
    }

    public class Workbook
    {
        public IEnumerable<Worksheet> Worksheets { get; }

        public void Close(object SaveChanges = null)
        {
        }
    }

    public class Worksheet
    {
        public string Name { get; }

        public Range UsedRange { get; }

        public Range Cells { get; }
    }

    public class Range
    {
        public Range this[int row, int column] => null;

        public object Value2 { get; }

        public Range Rows { get; }

        public Range Columns { get; }

        public int Count { get; }
    }
}
