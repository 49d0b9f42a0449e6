// Stand-in for ExtremeML (ExtremeML.Packaging.SpreadsheetDocumentWrapper and the wrappers it hands
// out): only the members Quavelix.Domain's ExcelExportManager calls, handing on to
// DocumentFormat.OpenXml. Fill writes the rows below a named table's header row and stretches the
// table over them; disposing the wrapper saves the workbook.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ExtremeML.Packaging
{
    /// <summary>
    /// Open edits the workbook in place, and Dispose saves and closes it, so nothing may be called
    /// after disposal. GetTablePart searches every worksheet and returns the first table whose Name
    /// or DisplayName matches. Fill takes the header row and first column from the top-left corner
    /// of the table's reference and writes item i into sheet row header + 1 + i, keeping rows and
    /// cells in order. It then moves the bottom-right corner to row header + max(count, 1): for a
    /// table at A1:D2, two items give A1:D3.
    /// </summary>
    public class SpreadsheetDocumentWrapper : IDisposable
    {
        private readonly SpreadsheetDocument _document;

        private SpreadsheetDocumentWrapper(SpreadsheetDocument document)
        {
            _document = document;
            WorkbookPart = new WorkbookPartWrapper(document.WorkbookPart);
        }

        /// <summary>
        /// Opens an existing workbook for editing.
        /// </summary>
        public static SpreadsheetDocumentWrapper Open(string path)
        {
            return new SpreadsheetDocumentWrapper(SpreadsheetDocument.Open(path, true));
        }

        public WorkbookPartWrapper WorkbookPart { get; private set; }

        /// <summary>
        /// Saves the changes and closes the file.
        /// </summary>
        public void Dispose()
        {
            _document.Dispose();
        }
    }

    public class WorkbookPartWrapper
    {
        private readonly WorkbookPart _part;

        internal WorkbookPartWrapper(WorkbookPart part)
        {
            _part = part;
        }

        /// <summary>
        /// The table of that name (or display name) on any worksheet; null when there is none.
        /// </summary>
        public TableDefinitionPartWrapper GetTablePart(string name)
        {
            foreach (WorksheetPart worksheetPart in _part.WorksheetParts)
            {
                foreach (TableDefinitionPart tablePart in worksheetPart.TableDefinitionParts)
                {
                    if (tablePart.Table.Name == name || tablePart.Table.DisplayName == name)
                    {
                        return new TableDefinitionPartWrapper(worksheetPart, tablePart);
                    }
                }
            }
            return null;
        }
    }

    public class TableDefinitionPartWrapper
    {
        internal TableDefinitionPartWrapper(WorksheetPart worksheetPart, TableDefinitionPart tablePart)
        {
            Table = new TableWrapper(worksheetPart, tablePart);
        }

        public TableWrapper Table { get; private set; }
    }

    public class TableWrapper
    {
        private readonly WorksheetPart _worksheetPart;
        private readonly TableDefinitionPart _tablePart;

        internal TableWrapper(WorksheetPart worksheetPart, TableDefinitionPart tablePart)
        {
            _worksheetPart = worksheetPart;
            _tablePart = tablePart;
        }

        /// <summary>
        /// Writes one sheet row per item below the header row, one cell per value in column order,
        /// and makes the table (and its filter) span the written rows.
        /// </summary>
        public void Fill(object[][] rows)
        {
            Table table = _tablePart.Table;
            string[] corners = table.Reference.Value.Split(':');
            int firstColumn = ColumnIndex(corners[0]);
            uint headerRow = RowIndex(corners[0]);
            SheetData sheetData = _worksheetPart.Worksheet.GetFirstChild<SheetData>();

            for (int i = 0; i < rows.Length; i++)
            {
                Row row = GetRow(sheetData, headerRow + 1 + (uint)i);
                for (int j = 0; j < rows[i].Length; j++)
                {
                    SetCell(row, ColumnName(firstColumn + j) + row.RowIndex.Value, rows[i][j]);
                }
            }

            uint lastRow = headerRow + (uint)Math.Max(rows.Length, 1);
            string reference = corners[0] + ":" + Regex.Replace(corners[1], "[0-9]+", lastRow.ToString(CultureInfo.InvariantCulture));
            table.Reference = reference;
            if (table.AutoFilter != null)
            {
                table.AutoFilter.Reference = reference;
            }
            table.Save();
            _worksheetPart.Worksheet.Save();
        }

        private static Row GetRow(SheetData sheetData, uint index)
        {
            Row row = sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex.Value >= index);
            if (row != null && row.RowIndex.Value == index)
            {
                return row;
            }
            Row newRow = new Row { RowIndex = index };
            if (row == null)
            {
                sheetData.Append(newRow);
            }
            else
            {
                sheetData.InsertBefore(newRow, row);
            }
            return newRow;
        }

        private static void SetCell(Row row, string reference, object value)
        {
            Cell cell = row.Elements<Cell>().FirstOrDefault(c => c.CellReference.Value == reference);
            if (cell == null)
            {
                cell = new Cell { CellReference = reference };
                Cell next = row.Elements<Cell>().FirstOrDefault(c => ColumnIndex(c.CellReference.Value) > ColumnIndex(reference));
                if (next == null) row.Append(cell); else row.InsertBefore(cell, next);
            }
            cell.RemoveAllChildren();
            cell.DataType = null;

            if (value == null)
            {
                return;
            }
            if (value is string text)
            {
                cell.DataType = CellValues.InlineString;
                cell.Append(new InlineString(new Text(text)));
            }
            else if (value is bool flag)
            {
                cell.DataType = CellValues.Boolean;
                cell.Append(new CellValue(flag ? "1" : "0"));
            }
            else if (value is DateTime date)
            {
                cell.Append(new CellValue(date.ToOADate().ToString(CultureInfo.InvariantCulture)));
            }
            else if (value is IConvertible number && !(value is char))
            {
                cell.Append(new CellValue(number.ToDouble(CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)));
            }
            else
            {
                cell.DataType = CellValues.InlineString;
                cell.Append(new InlineString(new Text(value.ToString())));
            }
        }

        private static int ColumnIndex(string reference)
        {
            int index = 0;
            foreach (char c in reference.TakeWhile(char.IsLetter))
            {
                index = index * 26 + (char.ToUpperInvariant(c) - 'A' + 1);
            }
            return index - 1;
        }

        private static uint RowIndex(string reference)
        {
            return uint.Parse(new string(reference.SkipWhile(char.IsLetter).ToArray()), CultureInfo.InvariantCulture);
        }

        private static string ColumnName(int index)
        {
            string name = string.Empty;
            for (index++; index > 0; index = (index - 1) / 26)
            {
                name = (char)('A' + (index - 1) % 26) + name;
            }
            return name;
        }
    }
}
