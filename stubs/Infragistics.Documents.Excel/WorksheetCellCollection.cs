// Replacement for Infragistics.Documents.Excel (commercial, not to be had): a row's cells by column index.
using NPOI.SS.UserModel;

namespace Infragistics.Documents.Excel
{
    public class WorksheetCellCollection
    {
        private readonly Workbook _workbook;
        private readonly IRow _row;

        internal WorksheetCellCollection(Workbook workbook, IRow row)
        {
            _workbook = workbook;
            _row = row;
        }

        public WorksheetCell this[int index]
        {
            get { return new WorksheetCell(_workbook, _row.GetCell(index) ?? _row.CreateCell(index)); }
        }
    }
}
