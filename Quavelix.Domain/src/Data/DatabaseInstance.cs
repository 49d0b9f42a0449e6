/*
 * Stores subjects in a SQLite file at DataFileManager's database path, one row per subject keyed
 * by its Guid as text, with the subject serialized to XML by one shared XmlSerializer. Every
 * public method opens its own connection through Open, which also creates the table, then runs one
 * statement and disposes everything before returning, so no connection is held between calls.
 * DataFileManager.Initialize has to have run first, since Open reads its DatabaseFileFullName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using log4net;
using Microsoft.Data.Sqlite;
using Quavelix.Data.Exchange;

namespace Quavelix.Data
{
    /// <summary>
    /// The NDB store: the subjects in an embedded SQLite file, DataFileManager's database file, one
    /// row per subject holding it in the exchange format. Each call opens and closes the file; a
    /// missing file is created with its table.
    /// </summary>
    public class DatabaseInstance
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DatabaseInstance));
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(ExchangeSubject));

        private SqliteConnection Open()
        {
            // Pooling is off so that disposing the connection really closes the file, which
            // OverwriteDatabase copies over.
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = DataFileManager.Instance.DatabaseFileFullName,
                Pooling = false
            }.ToString());
            connection.Open();
            // Runs on every open so a new or empty file gets its table before any query; IF NOT
            // EXISTS makes it do nothing otherwise.
            Execute(connection, "CREATE TABLE IF NOT EXISTS Subjects (Id TEXT PRIMARY KEY, Data TEXT NOT NULL)");
            return connection;
        }

        private static SqliteCommand Command(SqliteConnection connection, string sql, Guid? id = null)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            if (id.HasValue)
            {
                // The Guid goes in as its default text form, e.g.
                // 0f8fad5b-d9cb-469f-a165-70867728950e, and every query uses the same form, so
                // lookups match the stored keys.
                command.Parameters.AddWithValue("$id", id.Value.ToString());
            }
            return command;
        }

        private static void Execute(SqliteConnection connection, string sql)
        {
            using (var command = Command(connection, sql))
            {
                command.ExecuteNonQuery();
            }
        }

        private static ExchangeSubject Read(string data)
        {
            using (var reader = new StringReader(data))
            {
                return (ExchangeSubject)Serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// True when the database file cannot be opened or fails SQLite's integrity check.
        /// </summary>
        public bool IsDatabaseCorrupted()
        {
            try
            {
                // Open creates a missing file, so a missing database counts as not corrupted.
                using (var connection = Open())
                using (var command = Command(connection, "PRAGMA integrity_check"))
                {
                    // integrity_check returns the single row "ok" for a sound file and otherwise
                    // rows of problems, of which ExecuteScalar takes the first. A file that is not
                    // SQLite fails in Open and lands in the catch.
                    return (string)command.ExecuteScalar() != "ok";
                }
            }
            catch (Exception ex)
            {
                Log.Error("Base de données illisible", ex);
                return true;
            }
        }

        public List<ExchangeSubject> GetAll()
        {
            var subjects = new List<ExchangeSubject>();
            using (var connection = Open())
            using (var command = Command(connection, "SELECT Data FROM Subjects"))
            using (var reader = command.ExecuteReader())
            {
                // Rows come in no set order. A row whose XML does not deserialize throws out of
                // GetAll.
                while (reader.Read())
                {
                    subjects.Add(Read(reader.GetString(0)));
                }
            }
            return subjects;
        }

        /// <summary>
        /// The stored subject with this id, or null.
        /// </summary>
        public ExchangeSubject Get(Guid id)
        {
            using (var connection = Open())
            using (var command = Command(connection, "SELECT Data FROM Subjects WHERE Id = $id", id))
            {
                var data = (string)command.ExecuteScalar();
                // Data is NOT NULL, so a null scalar only means that no row has this id.
                return data == null ? null : Read(data);
            }
        }

        /// <summary>
        /// Inserts the subject, or replaces the one with the same id.
        /// </summary>
        public void Save(ExchangeSubject subject)
        {
            // Serializing before opening means a subject that fails to serialize leaves the file
            // untouched.
            var data = new StringWriter();
            Serializer.Serialize(data, subject);
            using (var connection = Open())
            using (var command = Command(connection, "INSERT OR REPLACE INTO Subjects (Id, Data) VALUES ($id, $data)", subject.Id))
            {
                command.Parameters.AddWithValue("$data", data.ToString());
                command.ExecuteNonQuery();
            }
        }

        public void Delete(Guid id)
        {
            using (var connection = Open())
            using (var command = Command(connection, "DELETE FROM Subjects WHERE Id = $id", id))
            {
                // An unknown id deletes nothing and raises no error.
                command.ExecuteNonQuery();
            }
        }
    }
}
