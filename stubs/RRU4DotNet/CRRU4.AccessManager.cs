// Stand-in for the reader SDK (a device), used so that the program runs without the hardware.
// The access manager app on the simulated reader's Linux (KBRPTInterProcComm client 2). It keeps its
// access-control data, its settings and its event log in an in-memory SQLite database with the
// tables its page's SQL names (schema version 4). A table command runs the page's SQL there and
// answers in rows of cells: row count and column count (uint32, little-endian), then the column
// names and the cells row by row, each UTF-8 and zero-terminated; SQL that SQLite refuses answers
// RCP_ERR_NON_SPEC with SQLite's message, and a transaction it leaves open is rolled back. Backup
// answers the database file, restore takes one of this app. Asked for its log, the app first logs,
// when logging is on, each tag of the simulated field that a read point sees (a read point's
// antennas are reader ports) and that is in its tag list: every time, or (log after time) only when
// the tag was not logged there within the log delay, in seconds.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;

namespace RRU4DotNet
{
    public partial class CRRU4
    {
        // command codes of the access manager; its settings are get N, set N + 1 from GetLogEnabled on
        static class AccessManagerCode
        {
            public const ushort SQLVersion = 0, SQLTableCommand = 1, BackupDB = 2, RestoreDB = 3, GetLicenseKeyOld = 4, SetLicenseKeyOld = 5,
                GetVersion = 6, GetLogByDateTime = 7, DeleteLogByDateTime = 8, GetLogEnabled = 9, SetHeartbeat = 16, GetLicenseKey = 18;
        }

        // settings in the order of their commands: key, size of the value in the frames, first value
        // (log on, 60 s delay, log after time, no heartbeat)
        static readonly (string Key, int Size, uint First)[] AccessManagerSettings = [("LogEnabled", 1, 1), ("LogDelay", 4, 60), ("LogDelayMode", 4, 1), ("Heartbeat", 4, 0)];

        const string AccessManagerSchema = """
            CREATE TABLE DBInfo (Key TEXT PRIMARY KEY, Value TEXT);
            CREATE TABLE Setting (Key TEXT PRIMARY KEY, Value INTEGER NOT NULL);
            CREATE TABLE UserGroup (Id INTEGER PRIMARY KEY, Name TEXT NOT NULL);
            CREATE TABLE TagUserGroup (Id INTEGER PRIMARY KEY, Name TEXT NOT NULL, EPC TEXT NOT NULL, TID TEXT NOT NULL, IdUserGroup INTEGER NOT NULL REFERENCES UserGroup (Id));
            CREATE TABLE ReadPoint (Id INTEGER PRIMARY KEY, Name TEXT NOT NULL, TimeToRead INTEGER NOT NULL);
            CREATE TABLE ReadPointAntenna (Id INTEGER PRIMARY KEY, IdReadPoint INTEGER NOT NULL REFERENCES ReadPoint (Id), Antenna INTEGER NOT NULL, AntennaProperty INTEGER NOT NULL DEFAULT 0);
            CREATE TABLE Input (Id INTEGER PRIMARY KEY, Name TEXT NOT NULL, GPIOCard INTEGER NOT NULL, GPIOInput INTEGER NOT NULL);
            CREATE TABLE ReadPointInput (Id INTEGER PRIMARY KEY, IdReadPoint INTEGER NOT NULL REFERENCES ReadPoint (Id), IdInput INTEGER NOT NULL REFERENCES Input (Id));
            CREATE TABLE Output (Id INTEGER PRIMARY KEY, Name TEXT NOT NULL, GPIOCard INTEGER NOT NULL, GPIOOutput INTEGER NOT NULL, Duration INTEGER NOT NULL, Color INTEGER NOT NULL DEFAULT 0);
            CREATE TABLE ReadPointUserGroupOutput (Id INTEGER PRIMARY KEY, IdReadPoint INTEGER NOT NULL REFERENCES ReadPoint (Id),
                IdUserGroup INTEGER NOT NULL REFERENCES UserGroup (Id), IdOutput INTEGER NOT NULL REFERENCES Output (Id));
            CREATE TABLE Log (Id INTEGER PRIMARY KEY, ReadPoint TEXT NOT NULL, Name TEXT NOT NULL, DateTime TEXT NOT NULL);
            """;

        SqliteConnection _accessManagerDatabase;

        static SqliteConnection NewAccessManagerDatabase()
        {
            var db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            // double-quoted text that names no column is a string, as in SQLite's default build (the page's SQL writes strings so)
            SQLitePCL.raw.sqlite3_db_config(db.Handle, SQLitePCL.raw.SQLITE_DBCONFIG_DQS_DML, 1, out _);
            SQLitePCL.raw.sqlite3_db_config(db.Handle, SQLitePCL.raw.SQLITE_DBCONFIG_DQS_DDL, 1, out _);
            Table(db, AccessManagerSchema);
            Table(db, "INSERT INTO DBInfo (Key, Value) VALUES (@key, @value)", ("@key", "SchemaVersion"), ("@value", "4"));
            foreach (var (key, _, first) in AccessManagerSettings)
                Table(db, "INSERT INTO Setting (Key, Value) VALUES (@key, @value)", ("@key", key), ("@value", first));
            return db;
        }

        (tResultFlag, byte[])? AccessManagerAnswer(ushort code, byte[] payload)
        {
            var db = _accessManagerDatabase ??= NewAccessManagerDatabase();
            try
            {
                switch (code)
                {
                    case AccessManagerCode.SQLVersion:
                        return (Done, Encoding.ASCII.GetBytes(db.ServerVersion));
                    case AccessManagerCode.SQLTableCommand:
                        return (Done, Table(db, Encoding.UTF8.GetString(payload).TrimEnd('\0')));
                    case AccessManagerCode.BackupDB:
                        return (Done, Backup(db));
                    case AccessManagerCode.RestoreDB:
                        Restore(db, payload);
                        return (Done, []);
                    case AccessManagerCode.GetLicenseKeyOld or AccessManagerCode.SetLicenseKeyOld:
                        return LicenceAnswer(ReaderAppClientID.AccessManager, (ushort)(AccessManagerCode.GetLicenseKey + code - AccessManagerCode.GetLicenseKeyOld));
                    case AccessManagerCode.GetVersion:
                        return (Done, AppVersion(1, 9, 0, 1));
                    case AccessManagerCode.GetLogByDateTime or AccessManagerCode.DeleteLogByDateTime:
                        if (payload.Length != 8) return (OutOfRange, []);
                        (string, object)[] range = [("@from", LogTime(BinaryPrimitives.ReadInt32LittleEndian(payload))), ("@to", LogTime(BinaryPrimitives.ReadInt32LittleEndian(payload.AsSpan(4))))];
                        if (code == AccessManagerCode.GetLogByDateTime)
                        {
                            LogTheTagsReadPointsSee(db);
                            return (Done, Table(db, "SELECT Id, ReadPoint, Name, DateTime FROM Log WHERE DateTime BETWEEN @from AND @to ORDER BY Id", range));
                        }
                        Table(db, "DELETE FROM Log WHERE DateTime BETWEEN @from AND @to", range);
                        return (Done, []);
                    case >= AccessManagerCode.GetLogEnabled and <= AccessManagerCode.SetHeartbeat:
                        var (key, size, _) = AccessManagerSettings[(code - AccessManagerCode.GetLogEnabled) / 2];
                        var value = new byte[4];
                        if ((code - AccessManagerCode.GetLogEnabled) % 2 == 0)
                        {
                            BinaryPrimitives.WriteUInt32LittleEndian(value, Setting(db, key));
                            return (Done, value[..size]);
                        }
                        if (payload.Length != size) return (OutOfRange, []);
                        payload.CopyTo(value, 0);
                        Table(db, "UPDATE Setting SET Value = @value WHERE Key = @key", ("@value", BinaryPrimitives.ReadUInt32LittleEndian(value)), ("@key", key));
                        return (Done, []);
                }
            }
            catch (SqliteException e)
            {
                if (SQLitePCL.raw.sqlite3_get_autocommit(db.Handle) == 0) Table(db, "ROLLBACK");
                return (tResultFlag.RCP_ERR_NON_SPEC, Encoding.UTF8.GetBytes(e.Message));
            }
            return null;
        }

        // runs sql and answers the rows of its first statement that has columns (none: 0 rows of 0 columns)
        static byte[] Table(SqliteConnection db, string sql, params (string Name, object Value)[] parameters)
        {
            using var command = new SqliteCommand(sql, db);
            foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value);
            using var reader = command.ExecuteReader();
            var cells = new List<string>();
            uint rows = 0, columns = 0;
            do
            {
                if (reader.FieldCount == 0 || columns > 0) continue;
                columns = (uint)reader.FieldCount;
                cells.AddRange(Enumerable.Range(0, reader.FieldCount).Select(reader.GetName));
                for (; reader.Read(); rows++)
                    cells.AddRange(Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? "" : reader.GetString(i)));
            } while (reader.NextResult());
            var answer = new byte[8];
            BinaryPrimitives.WriteUInt32LittleEndian(answer, rows);
            BinaryPrimitives.WriteUInt32LittleEndian(answer.AsSpan(4), columns);
            return [.. answer, .. Encoding.UTF8.GetBytes(string.Concat(cells.Select(c => c + '\0')))];
        }

        static uint Setting(SqliteConnection db, string key)
        {
            using var command = new SqliteCommand("SELECT Value FROM Setting WHERE Key = @key", db);
            command.Parameters.AddWithValue("@key", key);
            return Convert.ToUInt32(command.ExecuteScalar());
        }

        // times in the log as SQLite's CURRENT_TIMESTAMP writes them (UTC)
        static string LogTime(DateTime utc) => utc.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        static string LogTime(int secondsSince1970) => LogTime(DateTime.UnixEpoch.AddSeconds(secondsSince1970));

        void LogTheTagsReadPointsSee(SqliteConnection db)
        {
            if (Setting(db, "LogEnabled") == 0) return;
            var now = DateTime.UtcNow;
            var since = Setting(db, "LogDelayMode") == 0 ? now : now.AddSeconds(-Setting(db, "LogDelay"));
            foreach (var tag in _field.Where(t => !t.Killed))
                Table(db, """
                    INSERT INTO Log (ReadPoint, Name, DateTime)
                    SELECT DISTINCT r.Name, t.Name, @now FROM ReadPoint r JOIN ReadPointAntenna a ON a.IdReadPoint = r.Id JOIN TagUserGroup t ON t.EPC = @epc
                    WHERE a.Antenna = @port AND NOT EXISTS (SELECT 1 FROM Log l WHERE l.ReadPoint = r.Name AND l.Name = t.Name AND l.DateTime > @since)
                    """, ("@now", LogTime(now)), ("@since", LogTime(since)), ("@epc", tag.Epc.ToString()), ("@port", tag.Port));
        }

        static byte[] Backup(SqliteConnection db)
        {
            var path = Path.GetTempFileName();
            try
            {
                using (var file = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString()))
                {
                    file.Open();
                    db.BackupDatabase(file);
                }
                return File.ReadAllBytes(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        static void Restore(SqliteConnection db, byte[] data)
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, data);
                using var file = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Mode = SqliteOpenMode.ReadOnly, Pooling = false }.ToString());
                file.Open();
                Setting(file, "LogEnabled"); // a database of this app, else SQLite's error
                file.BackupDatabase(db);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
