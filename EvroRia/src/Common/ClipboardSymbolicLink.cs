using System.Text;

namespace EvroRia.Common
{
  /// <summary>
  /// Helper for creating Symbolic Link Files for the Microsoft Excel Clipboard.
  /// </summary>
  public class ClipboardSymbolicLink
  {
    private StringBuilder symbolicLinkBuilder;
    private int rowIndex;
    private int columnIndex;
    public ClipboardSymbolicLink()
    {
      // SYLK row and column indexes start at 1.
      rowIndex = 1;
      columnIndex = 1;
      this.symbolicLinkBuilder = new StringBuilder();
    }

    public override string ToString()
    {
      // Wraps the cell records between the ID header and the closing E record.
      return string.Format(System.Globalization.CultureInfo.CurrentCulture, "ID;PWXL;N;E\r\nF;FG0G\r\n{0}E", symbolicLinkBuilder.ToString());
    }

    /// <summary>
    /// Advances the current row for symbolic link writing.
    /// </summary>
    public void AdvanceRow()
    {
      rowIndex++;
      columnIndex = 1;
    }

    /// <summary>
    /// Advances the current column for symbolic link writing.
    /// </summary>
    public void AdvanceColumn()
    {
      columnIndex++;
    }

    /// <summary>
    /// Appends a cell of data to the SYLK file.
    /// </summary>
    /// <param name="data">The data.</param>
    public void AppendCellData(string data)
    {
      // Null or empty data writes no record, but the cell position is still advanced by the
      // caller.
      if (string.IsNullOrEmpty(data)) return;
      // Row 2, column 3, "abc" gives C;Y2;X3;K"abc".
      symbolicLinkBuilder.AppendFormat("C;Y{0};X{1};K\"{2}\"\r\n", rowIndex, columnIndex, data);
    }
  }
}
