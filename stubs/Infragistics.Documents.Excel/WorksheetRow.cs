// Replacement for Infragistics.Documents.Excel (commercial, not to be had): one row of a sheet.
using NPOI.SS.UserModel;

namespace Infragistics.Documents.Excel
{
    public class WorksheetRow
    {
        internal WorksheetRow(Workbook workbook, IRow row)
        {
            Cells = new WorksheetCellCollection(workbook, row);
        }

        public WorksheetCellCollection Cells { get; }
    }
}
