// Replacement for Infragistics.Documents.Excel (commercial, not to be had): the file format 003 sets.
namespace Infragistics.Documents.Excel
{
    public enum WorkbookFormat
    {
        /// <summary>The binary .xls format (BIFF8), written by NPOI's HSSF.</summary>
        Excel97To2003
    }
}
