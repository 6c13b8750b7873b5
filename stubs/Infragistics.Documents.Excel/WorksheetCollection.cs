// Replacement for Infragistics.Documents.Excel (commercial, not to be had): a workbook's sheets.
namespace Infragistics.Documents.Excel
{
    public class WorksheetCollection
    {
        private readonly Workbook _workbook;

        internal WorksheetCollection(Workbook workbook)
        {
            _workbook = workbook;
        }

        public Worksheet Add(string name)
        {
            return new Worksheet(_workbook, _workbook.Book.CreateSheet(name));
        }
    }
}
