// Stand-in for System.Data.SqlLocalDb (SQL Server LocalDB): each named instance is its own MariaDB server.
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Threading;
using MySqlConnector;

namespace System.Data.SqlLocalDb
{
    public class SqlLocalDbProvider
    {
        public ISqlLocalDbInstance GetInstance(string instanceName)
        {
            return new SqlLocalDbInstance(instanceName);
        }
    }

    public interface ISqlLocalDbInstance
    {
        void Start();
        ISqlLocalDbInstanceInfo GetInstanceInfo();
        SqlConnection CreateConnection();
    }

    public interface ISqlLocalDbInstanceInfo
    {
        bool IsRunning { get; }
    }

    internal class SqlLocalDbInstance : ISqlLocalDbInstance, ISqlLocalDbInstanceInfo
    {
        private static readonly object Sperre = new object();
        private readonly string _ordner;
        private readonly string _connectionString;

        public SqlLocalDbInstance(string name)
        {
            // Ein Datenordner pro Instanz, der Socket liegt darin
            _ordner = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SqlLocalDb", name);
            _connectionString = new MySqlConnectionStringBuilder
            {
                Server = Path.Combine(_ordner, "s.sock"),
                ConnectionProtocol = MySqlConnectionProtocol.UnixSocket,
                UserID = "root",
                GuidFormat = MySqlGuidFormat.Char36
            }.ConnectionString;
        }

        public bool IsRunning
        {
            get
            {
                try
                {
                    using (var conn = new MySqlConnection(_connectionString))
                    {
                        conn.Open();
                    }
                    return true;
                }
                catch (MySqlException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// The info is this instance itself, so IsRunning tries a connection on every read, whereas
        /// the library's info holds the state as of the GetInstanceInfo call.
        /// </summary>
        public ISqlLocalDbInstanceInfo GetInstanceInfo()
        {
            return this;
        }

        public SqlConnection CreateConnection()
        {
            return new SqlConnection(_connectionString);
        }

        public void Start()
        {
            // Gleichzeitige Starts im selben Prozess warten aufeinander
            lock (Sperre)
            {
                if (IsRunning)
                    return;
                Directory.CreateDirectory(_ordner);
                // Beim ersten Start den Datenordner anlegen; der Server läuft im Hintergrund weiter,
                // seine Ausgabe geht in server.log, nicht auf die Konsole des Aufrufers.
                var info = new ProcessStartInfo("/bin/sh", "-c \"" +
                    "test -d \\\"$D/mysql\\\" || mariadb-install-db --no-defaults --datadir=\\\"$D\\\" --auth-root-authentication-method=normal --user=$(id -un) >>\\\"$D/server.log\\\" 2>&1; " +
                    "PATH=$PATH:/usr/sbin mariadbd --no-defaults --datadir=\\\"$D\\\" --socket=\\\"$D/s.sock\\\" --skip-networking --user=$(id -un) </dev/null >>\\\"$D/server.log\\\" 2>&1 &\"");
                info.UseShellExecute = false;
                info.EnvironmentVariables["D"] = _ordner;
                Process.Start(info).WaitForExit();
                // If the server never answers, Start returns after about 60 s (600 waits of 100
                // ms) without an error, whereas the library's Start throws when the instance
                // cannot be started.
                for (int i = 0; i < 600 && !IsRunning; i++)
                    Thread.Sleep(100);
            }
        }
    }
}
