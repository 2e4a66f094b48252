/*
 * Holds one cell's text with its column index and owning table name.
 */
namespace MiriLia.NsModules.Legacy
{
    public class TableCell
    {
        public string TableName { get; set; } = string.Empty;

        public TableCell(int col,string content,string tableName)
        {
            this.ColIndex = col;
            this.Value = content;
            // This replaces the empty-string default, so passing null leaves TableName null.
            this.TableName = tableName;
        }
        public int ColIndex { get; set; }
        public string Value { get; set; }
    }

}
