using System;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace Mitemex.Tests
{
    /// <summary>Databases for the SQL server stand-in, and measure blobs in the format Azure.cs reads.</summary>
    static class Database
    {
        public static string Sample => Path.Combine(AppContext.BaseDirectory, "sample.sql");

        /// <summary>A SQLite script for the server's fresh database.</summary>
        public static string Script(string sql)
        {
            string path = Path.Combine(Phone.NewFolder(), "db.sql");
            System.IO.File.WriteAllText(path, sql);
            return path;
        }

        /// <summary>A database file built from a script, that a test can change while the app runs.</summary>
        public static string File(string script)
        {
            string path = Path.Combine(Phone.NewFolder(), "db.db");
            Execute(path, System.IO.File.ReadAllText(script));
            return path;
        }

        public static void Execute(string db, string sql, params (string Name, object Value)[] parameters)
        {
            using (var connection = new SqliteConnection("Data Source=" + db + ";Pooling=False"))
            using (var command = new SqliteCommand(sql, connection))
            {
                connection.Open();
                foreach (var (name, value) in parameters)
                    command.Parameters.AddWithValue(name, value);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>Adds a reading to TBL_code_DATA, taken ago before now.</summary>
        public static void AddReading(string db, string code, TimeSpan ago, int version, byte[] measures)
        {
            Execute(db, "INSERT INTO [TBL_" + code + "_DATA] SELECT COALESCE(MAX(Id), 0) + 1, @time, @version, @measures FROM [TBL_" + code + "_DATA]",
                ("@time", (DateTime.Now - ago).ToString("yyyy-MM-dd HH:mm:ss")), ("@version", version), ("@measures", measures));
        }

        /// <summary>A station's readings as the sample's: noise; lux and uv; temperature, pressure, humidity and IAQ; CO2 and VOC.</summary>
        public static byte[] Readings(double temperature, double iaq, int version = 3, double noise = 40)
        {
            return Blob(version, (1, new[] { noise }), (2, new[] { 320.0, 2 }), (7, new[] { temperature, 1013, 48, iaq }), (5, new[] { 650.0, 120 }));
        }

        /// <summary>Version 3 puts every sensor at address 0, as versions 1 and 2 read them.</summary>
        public static byte[] Blob(int version, params (int Type, double[] Values)[] sensors)
        {
            var blob = new MemoryStream();
            blob.WriteByte((byte)sensors.Length);
            foreach (var (type, values) in sensors)
            {
                if (version == 3)
                    blob.WriteByte(0);
                blob.Write(new byte[] { (byte)type, 0, 0, (byte)values.Length });
                foreach (double value in values)
                {
                    byte[] bytes = version == 1 ? BitConverter.GetBytes(value) : BitConverter.GetBytes((float)value);
                    blob.Write(bytes, 0, bytes.Length);
                }
            }
            return blob.ToArray();
        }

        public const string DataTable = "CREATE TABLE [TBL_ABCD1234_DATA] (Id INT, TimeStamp DATETIME, Version INT, Measures VARBINARY);";
    }
}
