using System;
using System.Diagnostics;
using System.IO;

namespace SELROTEC.ACSystem.Fxn.Util.Tests
{
    /// <summary>
    /// Starts stubs/tds_sqlite_server.py, the SQL Server stand-in, on a free port with a temporary folder, and stops it.
    /// </summary>
    public sealed class SqlServerStandIn : IDisposable
    {
        private readonly Process _process;

        public SqlServerStandIn()
        {
            Folder = Path.Combine(Path.GetTempPath(), "tds-standin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "tds_sqlite_server.py")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            ProcessStartInfo start = new ProcessStartInfo("python3")
            {
                Arguments = string.Format("\"{0}\" 0 \"{1}\"", Path.Combine(root, "stubs", "tds_sqlite_server.py"), Folder),
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            _process = Process.Start(start);
            string line = _process.StandardOutput.ReadLine();
            Port = int.Parse(line.Substring(line.LastIndexOf(':') + 1));
        }

        public string Folder { get; private set; }

        public int Port { get; private set; }

        public string ConnectionString(string database)
        {
            return string.Format("Data Source=127.0.0.1,{0};Initial Catalog={1};User ID=sa;Password=standin;", Port, database);
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }
}
