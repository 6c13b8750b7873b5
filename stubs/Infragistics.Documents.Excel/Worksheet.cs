// Replacement for Infragistics.Documents.Excel (commercial, not to be had): one sheet, rows made on first use.
using NPOI.SS.UserModel;

namespace Infragistics.Documents.Excel
{
    public class Worksheet
    {
        internal Worksheet(Workbook workbook, ISheet sheet)
        {
            Rows = new WorksheetRowCollection(workbook, sheet);
        }

        public WorksheetRowCollection Rows { get; }
    }
}
