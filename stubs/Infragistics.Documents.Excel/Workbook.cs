// Replacement for Infragistics.Documents.Excel (commercial, not to be had): a workbook whose writing NPOI does.
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace Infragistics.Documents.Excel
{
    public class Workbook
    {
        private ICellStyle _dateStyle;

        public Workbook()
        {
            SetCurrentFormat(WorkbookFormat.Excel97To2003);
        }

        internal IWorkbook Book { get; private set; }

        public WorksheetCollection Worksheets { get; private set; }

        /// <summary>Starts an empty workbook of that format (set it before adding sheets).</summary>
        public void SetCurrentFormat(WorkbookFormat format)
        {
            Book = new HSSFWorkbook();
            Worksheets = new WorksheetCollection(this);
            _dateStyle = null;
        }

        /// <summary>The style that shows a DateTime cell as a date rather than as its serial number.</summary>
        internal ICellStyle DateStyle
        {
            get
            {
                if (_dateStyle == null)
                {
                    _dateStyle = Book.CreateCellStyle();
                    _dateStyle.DataFormat = Book.CreateDataFormat().GetFormat("yyyy-mm-dd hh:mm");
                }
                return _dateStyle;
            }
        }

        public void Save(string fileName)
        {
            using (FileStream fs = File.Create(fileName))
                Book.Write(fs);
        }
    }
}
