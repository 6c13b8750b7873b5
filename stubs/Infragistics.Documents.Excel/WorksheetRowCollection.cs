// Replacement for Infragistics.Documents.Excel (commercial, not to be had): a sheet's rows by index.
using NPOI.SS.UserModel;

namespace Infragistics.Documents.Excel
{
    public class WorksheetRowCollection
    {
        private readonly Workbook _workbook;
        private readonly ISheet _sheet;

        internal WorksheetRowCollection(Workbook workbook, ISheet sheet)
        {
            _workbook = workbook;
            _sheet = sheet;
        }

        public WorksheetRow this[int index]
        {
            get { return new WorksheetRow(_workbook, _sheet.GetRow(index) ?? _sheet.CreateRow(index)); }
        }
    }
}
