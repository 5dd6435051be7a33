/*
 * Backs up a list of SQL Server tables into one zip file and restores such a zip into a database.
 * Backup reads each table's schema and rows, splits the rows into chunks, and writes each chunk
 * under an entry named schema.table.part.bin. Each chunk is a BinaryFormatter-serialized
 * List<object[]>: its first element holds the schema DataTable and the rest are row value arrays.
 * Restore walks the entries, takes schema and table from the entry name, deserializes under a type
 * allow-list, rebuilds the rows and bulk-copies them. The remaining helpers build zip and xml file
 * names from a prefix and a client code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using ICSharpCode.SharpZipLib.Zip;

namespace SELROTEC.ACSystem.Fxn.Util
{
    public static class BinaryBackupRestoreControl
    {
        /// <summary>
        /// One connection stays open across all tables and is closed in finally, even when a table
        /// fails partway.
        /// </summary>
        public static void ExecuteBackupCompanyDatabase(IEnumerable<BinaryBackupTableData> allTable, string connectionString, int commandTimeout, string zipFilePath)
        {
            using (SqlConnection connection = new SqlConnection())
            {
                connection.ConnectionString = connectionString;
                connection.Open();
                try
                {
                    // 出力バイナリStreamを作る
                    using (FileStream fileStream = File.Create(zipFilePath))
                    {
                        // 出力するバイナリStreamを圧縮するためのストリームに関連つける
                        using (ZipOutputStream zipOutputStream = new ZipOutputStream(fileStream))
                        {
                            // Level 1 is SharpZipLib's fastest compression setting, which trades
                            // file size for speed on large tables.
                            zipOutputStream.SetLevel(1);
                            foreach (BinaryBackupTableData table in allTable)
                            {
                                // Part numbers restart at 0 for every table and grow by one per
                                // chunk, e.g. dbo.T_A.0.bin, then dbo.T_A.1.bin.
                                int objectListPart = 0;
                                // テーブル名からバインナリファイル名を作成
                                string fileName = string.Format("{0}.{1}.{2}.bin", table.TableSchema, table.TableName, objectListPart);
                                // テーブル毎のdatarow数上限
                                int containMax = 50000;
                                // Tables in _blobTableList are matched by exact, case-sensitive
                                // name and get a 100-row limit instead of 50000, so each of their
                                // chunks holds far fewer rows.
                                if (_blobTableList.Contains(table.TableName))
                                {
                                    containMax = 100;
                                }
                                using (DataTable dt = new DataTable())
                                {
                                    // 出力するシリアライズを行うオブジェクト格納用
                                    List<object[]> objList = new List<object[]>();
                                    // Schema and table are bracket-quoted through QuoteName; the
                                    // same text serves both the schema read and the data read.
                                    string sql =
                                        string.Format(
                                            "SELECT * FROM {0}.{1}",
                                            QuoteName(table.TableSchema), QuoteName(table.TableName));
                                    using (SqlDataAdapter sda = new SqlDataAdapter(sql, connection))
                                    {
                                        sda.SelectCommand.CommandTimeout = commandTimeout;
                                        // アダプタのFillSchemaを使用してテーブル構造を取得　※キー情報も必要なため
                                        sda.FillSchema(dt, SchemaType.Mapped);
                                        // A DataTable needs a name before it can be serialized, so
                                        // the table name is set here.
                                        dt.TableName = table.TableName;
                                        // Makes string comparisons in this table, including its
                                        // key constraints, treat values that differ only by case
                                        // as distinct.
                                        dt.CaseSensitive = true;
                                    }

                                    // ColumnNameとdatatypeを格納する
                                    objList.Add(new object[] { dt });

                                    // Rows come from a second query over the same open connection;
                                    // FillSchema above returned only columns and keys, so dt
                                    // itself stays empty and travels purely as schema.
                                    using (SqlCommand command = new SqlCommand(sql, connection))
                                    {
                                        using (SqlDataReader reader = command.ExecuteReader())
                                        {
                                            while (reader.Read())
                                            {
                                                // Each row becomes an object[] in column order; SQL
                                                // NULLs arrive as DBNull.Value, which the restore
                                                // allow-list admits.
                                                object[] values = new object[dt.Columns.Count];
                                                reader.GetValues(values);
                                                objList.Add(values);
                                                // The list holds the schema element plus the rows,
                                                // so it passes containMax after exactly containMax
                                                // rows. With the 100 limit, the 101st item triggers
                                                // a write of 100 rows.
                                                if (objList.Count > containMax)
                                                {
                                                    AddZipStreamBinaryFormatter(fileName, zipOutputStream, objList);
                                                    // 大規模対応
                                                    zipOutputStream.Flush();
                                                    objList.Clear();
                                                    // Every new chunk starts again with the schema
                                                    // element, so each entry can be restored on its own.
                                                    objList.Add(new object[] { dt });
                                                    objectListPart = objectListPart + 1;
                                                    fileName = string.Format(
                                                        "{0}.{1}.{2}.bin", table.TableSchema, table.TableName, objectListPart);
                                                }

                                            }
                                        }
                                    }

                                    // Writes the remaining rows. An empty table still yields part
                                    // 0 holding only the schema. A row count that is an exact
                                    // multiple of the limit yields a final part with no rows: 200
                                    // rows at limit 100 give parts 0, 1 and a schema-only 2.
                                    AddZipStreamBinaryFormatter(fileName, zipOutputStream, objList);
                                    // 大規模対応
                                    zipOutputStream.Flush();
                                }
                            }
                            // Finish writes the zip central directory, which readers other than a
                            // sequential ZipInputStream rely on to list the entries.
                            zipOutputStream.Finish();
                        }
                    }
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        // ストリームに出力
        private static void AddZipStreamBinaryFormatter(
            string entryName, ZipOutputStream zipOutputStream, List<object[]> objList)
        {
            // 保存するファイル名の設定

            ZipEntry zipEntry = new ZipEntry(entryName);
            // The whole chunk is serialized in memory first so that its length can be set on the
            // entry before PutNextEntry writes the header. The 5,000,000-byte buffer then copies
            // that memory into the zip piece by piece.
            byte[] buffer = new byte[5000000];

            // ファイル内容を作成
            using (MemoryStream memoryStream = new MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();
                // The list is serialized as one object graph, so the schema DataTable and every
                // row array go into this single entry.
                bf.Serialize(memoryStream, objList);

                // サイズ出力をしておく
                zipEntry.Size = memoryStream.Length;
                zipEntry.DateTime = DateTime.Now;

                // ファイル書込みの際、必ず、ファイルポインタを最初の位置にセットしておきましょう
                memoryStream.Position = 0;

                // PutNextEntry closes any entry still open, so consecutive calls produce
                // consecutive entries without an explicit CloseEntry.
                zipOutputStream.PutNextEntry(zipEntry);

                int sourceBytes;
                while ((sourceBytes = memoryStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    zipOutputStream.Write(buffer, 0, sourceBytes);
                }
            }
        }

        /// <summary>
        /// The target tables must already exist. When no column mappings are set, SqlBulkCopy maps
        /// columns by position, so each table's column order must match the backup's. Rows are
        /// appended to whatever the tables already hold.
        /// </summary>
        public static void ExecuteRestoreCompanyDatabase(string connectionString, int commandTimeout, string zipFilePath)
        {
            // Connectionの最大数が250になっため、プールを開放する
            SqlConnection.ClearAllPools();
            // コネクション
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                // 入力ストリーム
                using (FileStream fileStream = File.OpenRead(zipFilePath))
                {
                    // 解凍するためのストリーム
                    using (ZipInputStream zipInputStream = new ZipInputStream(fileStream))
                    {
                        // The connection is opened only after the zip file opens, so a missing
                        // file fails before any database work.
                        connection.Open();

                        // ZIP処理
                        try
                        {

                            // もしZipEntryの情報が存在する場合だけ解凍する
                            ZipEntry nextEntry;
                            while ((nextEntry = zipInputStream.GetNextEntry()) != null)
                            {
                                // 圧縮解除
                                string entryName = nextEntry.Name;
                                // The entry name gives schema and table: dbo.T_A.3.bin splits into
                                // dbo, T_A, 3 and bin. The part number and extension are ignored,
                                // so every part of a table goes to the same destination.
                                string[] tableData = entryName.Split('.');
                                string schema = tableData[0];
                                string tableName = tableData[1];
                                using (MemoryStream memStream = new MemoryStream())
                                {
                                    int size;
                                    byte[] uncompressedData = new byte[4096];
                                    // Read returns 0 at the end of the current entry, not the
                                    // whole archive, so this loop decompresses exactly one entry
                                    // into memory.
                                    while ((size = zipInputStream.Read(uncompressedData, 0, uncompressedData.Length)) > 0)
                                    {
                                        memStream.Write(uncompressedData, 0, size);
                                    }
                                    // 開放時にはpositionを始めに戻す！
                                    memStream.Position = 0;
                                    // テーブル構造取得用にアダプターで取得したテーブルにデータを反映するため
                                    BinaryFormatter bf = new BinaryFormatter();
                                    // バックアップが書き込む型だけを復元する
                                    bf.Binder = new BackupSerializationBinder();
                                    // A payload that names a type outside _restoreTypeList throws
                                    // SerializationException here and aborts the restore; tables
                                    // already bulk-copied from earlier entries stay in the
                                    // database.
                                    List<object[]> objList = (List<object[]>)bf.Deserialize(memStream);
                                    // Element 0 of every chunk is the schema DataTable written by
                                    // the backup. Its keys from FillSchema are enforced as rows
                                    // are added, so duplicate key values raise
                                    // ConstraintException.
                                    using (DataTable dt = objList[0][0] as DataTable)
                                    {
                                        for (int i = 1; i < objList.Count; i++)
                                        {
                                            DataRow newrow = dt.NewRow();
                                            // ItemArray takes the values in column order, which
                                            // matches how the backup read them with GetValues.
                                            newrow.ItemArray = objList[i];
                                            dt.Rows.Add(newrow);
                                        }
                                        // KeepIdentity writes the backed-up identity values
                                        // instead of letting the server assign new ones. With no
                                        // external transaction, batches already sent stay
                                        // committed if a later batch fails.
                                        using (SqlBulkCopy bulk = new SqlBulkCopy(connection, SqlBulkCopyOptions.KeepIdentity, null))
                                        {
                                            // The batch size equals the backup's normal chunk
                                            // limit, so a regular chunk of up to 50000 rows goes
                                            // to the server in one batch.
                                            bulk.BatchSize = 50000;
                                            bulk.BulkCopyTimeout = commandTimeout;
                                            // 送り先テーブルを指定
                                            bulk.DestinationTableName = string.Format("{0}.{1}", QuoteName(schema), QuoteName(tableName));
                                            bulk.WriteToServer(dt);
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            connection.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// バックアップのバイナリファイルに含まれる型だけを許可するバインダー
        /// </summary>
        private sealed class BackupSerializationBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Builds an assembly-qualified name and resolves it without throwing. An
                // unresolvable name, or any type not in _restoreTypeList, raises
                // SerializationException, which stops the whole deserialization.
                Type type = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName), false);
                if (type == null || !_restoreTypeList.Contains(type))
                {
                    throw new SerializationException(string.Format("バックアップに含まれない型です: {0}", typeName));
                }
                return type;
            }
        }

        // 行リスト、テーブル構造(DataTableとそのRemotingVersion)、DBNull(UnitySerializationHolder)、プリミティブ以外の列値の型
        private static readonly List<Type> _restoreTypeList = new List<Type>()
            {
                typeof(List<object[]>), typeof(DataTable), typeof(Version), typeof(DBNull).Assembly.GetType("System.UnitySerializationHolder"),
                typeof(Guid), typeof(DateTimeOffset)
            };

        // SQLの識別子として囲む
        private static string QuoteName(string name)
        {
            // Wraps the name in brackets and doubles any closing bracket: dbo gives [dbo], a]b
            // gives [a]]b], and null gives [].
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }


        #region バイナリバックアップのファイル名

        /// <summary>
        /// Fxバイナリバックアップzipファイル名
        /// </summary>
        /// <param name="clientCode">社内コード</param>
        /// <returns></returns>
        public static string GetFxBinaryZipFileName(string clientCode)
        {
            // For example, client code 123 gives Fxn_123xbinary.zip.
            return GetBinaryZipFileName("Fxn_", clientCode);
        }
        /// <summary>
        /// Fx記帳バイナリバックアップzipファイル名
        /// </summary>
        /// <param name="clientCode">社内コード</param>
        /// <returns></returns>
        public static string GetFxKzBinaryZipFileName(string clientCode)
        {
            return GetBinaryZipFileName("FxnKz_", clientCode);
        }

        /// <summary>
        /// eMeisterバイナリバックアップzipファイル名
        /// </summary>
        /// <param name="clientCode">社内コード</param>
        /// <returns></returns>
        public static string GetMeisterBinaryZipFileName(string clientCode)
        {
            return GetBinaryZipFileName("eMisFxn_", clientCode);
        }

        /// <summary>
        /// eMeister記帳バイナリバックアップzipファイル名
        /// </summary>
        /// <param name="clientCode">社内コード</param>
        /// <returns></returns>
        public static string GetMeisterKzBinaryZipFileName(string clientCode)
        {
            return GetBinaryZipFileName("eMKzFxn_", clientCode);
        }

        /// <summary>
        /// バイナリバックアップzipファイル名
        /// </summary>
        /// <param name="clientDBName"></param>
        /// <param name="clientCode"></param>
        /// <returns></returns>
        public static string GetBinaryZipFileName(string clientDBName, string clientCode)
        {
            // Appends .zip to the shared base name, so the zip and xml names for the same prefix
            // and code differ only in extension.
            return string.Format("{0}.zip", GetBinaryBackupNameBase(clientDBName, clientCode));
        }

        /// <summary>
        /// Fxバイナリバックアップxmlファイル名
        /// </summary>
        /// <param name="clientCode">社内コード</param>
        /// <returns></returns>
        public static string GetFxBinaryXmlFileName(string clientCode)
        {
            return GetBinaryXmlFileName("Fxn_", clientCode);
        }
        public static string GetFxKzBinaryXmlFileName(string clientCode)
        {
            return GetBinaryXmlFileName("FxnKz_", clientCode);
        }


        /// <summary>
        /// eMeisterバイナリバックアップxmlファイル名
        /// </summary>
        /// <param name="clientCode">社内コード</param>
        /// <returns></returns>
        public static string GetMeisterBinaryXmlFileName(string clientCode)
        {
            return GetBinaryXmlFileName("eMisFxn_", clientCode);
        }
        public static string GetMeisterKzBinaryXmlFileName(string clientCode)
        {
            return GetBinaryXmlFileName("eMkzFxn_", clientCode);
        }


        /// <summary>
        /// バイナリバックアップxmlファイル名
        /// </summary>
        /// <param name="clientDBName"></param>
        /// <param name="clientCode"></param>
        /// <returns></returns>
        public static string GetBinaryXmlFileName(string clientDBName, string clientCode)
        {
            return string.Format("{0}.xml", GetBinaryBackupNameBase(clientDBName, clientCode));
        }

        /// <summary>
        /// バイナリバックアップファイル名ベース
        /// </summary>
        /// <param name="clientDBName"></param>
        /// <param name="clientCode"></param>
        /// <returns></returns>
        private static string GetBinaryBackupNameBase(string clientDBName, string clientCode)
        {
            // Prefix and client code are joined with no separator before xbinary, e.g. Fxn_ and
            // 123 give Fxn_123xbinary.
            return string.Format("{0}{1}xbinary", clientDBName, clientCode);
        }
        #endregion

        /// <summary>
        /// Tables named here get the 100-row chunk limit during backup. Names are compared without
        /// schema, so a table with one of these names in any schema matches.
        /// </summary>
        private static List<string> _blobTableList = new List<string>()
            {
                "F_T_IBDATA", "F_M_MASBALANCEDATA", "F_M_PDFVIEWERDETAIL", "F_C_MTPWD", "F_T_MTDATA", "F_M_TCLDATABACKUP",
                "H_M_TRANSDATA", "H_M_TRANSDATA", "F_M_REGITOKEN", "F_T_DENSAIFILE", "F_M_BASTDATA4OLDVERSION", "F_M_SKDATA",
                "F_M_CNVDATA", "F_M_KMKDATA", "F_T_COOPSYSDATA", "F_C_USER", "BL_M_PRTLOGO", "F_T_BUGSTATUS", 
                "F_M_MONITORINGDATA", "H_M_SETUPDATA"
            };
    }
}
