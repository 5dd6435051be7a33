/*
 * Holds the schema and table name of one table to back up, both fixed at construction and read
 * during backup to build the query and entry names.
 */
namespace SELROTEC.ACSystem.Fxn.Util
{
    /// <summary>
    /// テーブルの情報を保有するための構造体
    /// </summary>
    public class BinaryBackupTableData
    {
        public BinaryBackupTableData(string schema, string name)
        {
            TableSchema = schema;
            TableName = name;
        }

        public string TableSchema { get; private set; }
        public string TableName { get; private set; }
    }
}
