// Replacement for Infragistics.Documents.Excel (commercial, not to be had): a cell whose value is written by type.
using System;
using NPOI.SS.UserModel;

namespace Infragistics.Documents.Excel
{
    public class WorksheetCell
    {
        private readonly Workbook _workbook;
        private readonly ICell _cell;

        internal WorksheetCell(Workbook workbook, ICell cell)
        {
            _workbook = workbook;
            _cell = cell;
        }

        /// <summary>Text, numbers, booleans and dates keep their type; null/DBNull leaves the cell blank; anything else is written as its text.</summary>
        public object Value
        {
            set
            {
                if (value == null || value is DBNull)
                    _cell.SetBlank();
                else if (value is DateTime)
                {
                    _cell.SetCellValue((DateTime)value);
                    _cell.CellStyle = _workbook.DateStyle;
                }
                else if (value is bool)
                    _cell.SetCellValue((bool)value);
                else if (!(value is Enum) && Type.GetTypeCode(value.GetType()) >= TypeCode.SByte && Type.GetTypeCode(value.GetType()) <= TypeCode.Decimal)
                    _cell.SetCellValue(Convert.ToDouble(value));
                else
                    _cell.SetCellValue(value.ToString());
            }
        }
    }
}
