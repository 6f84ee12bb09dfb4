/*
 * Keeps player-made coin shapes and designs in two SQLite tables over one connection that stays
 * open for the object's life. Inserts return the new row's id, and lookups rebuild the entity from
 * its row or give null when no row has that id.
 */
using System;
using Coinage.Classes.Enums;
using Coinage.Database.Entities;
using Microsoft.Data.Sqlite;

namespace Coinage.Database
{
    /// <summary>
    /// The server's store of player-made shapes and designs, one SQLite file in the world's data
    /// folder.
    /// </summary>
    internal sealed class CoinageDatabase : IDisposable
    {
        private readonly SqliteConnection _connection;

        public CoinageDatabase(string path)
        {
            _connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path }.ToString());
            _connection.Open();
            // AUTOINCREMENT ids start at 1 and climb, so stored shapes stay positive and apart
            // from the built-in shapes' negative ids.
            Execute("CREATE TABLE IF NOT EXISTS shapes (id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT NOT NULL, created_by TEXT, size INTEGER NOT NULL, outline TEXT NOT NULL)");
            Execute("CREATE TABLE IF NOT EXISTS designs (id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT NOT NULL, created_by TEXT, picture TEXT NOT NULL)");
        }

        /// <summary>
        /// Binds each (name, value) pair to its $-named placeholder; a null value goes in as DBNull
        /// and is stored as NULL, as with a missing CreatedBy.
        /// </summary>
        private SqliteCommand Command(string sql, params (string Name, object Value)[] parameters)
        {
            SqliteCommand command = _connection.CreateCommand();
            command.CommandText = sql;
            foreach (var (name, value) in parameters)
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return command;
        }

        private void Execute(string sql) => Command(sql).ExecuteNonQuery();

        /// <summary>
        /// The size is stored as its int (Small 0, Medium 1, Large 2), and RETURNING id gives back
        /// the new row's id, which ExecuteScalar returns as a long.
        /// </summary>
        public long InsertShape(CoinShape shape) => (long)Command(
            "INSERT INTO shapes (name, created_by, size, outline) VALUES ($name, $by, $size, $outline) RETURNING id",
            ("$name", shape.Name), ("$by", shape.CreatedBy), ("$size", (int)shape.Size), ("$outline", shape.Outline)).ExecuteScalar();

        public long InsertDesign(CoinDesign design) => (long)Command(
            "INSERT INTO designs (name, created_by, picture) VALUES ($name, $by, $picture) RETURNING id",
            ("$name", design.Name), ("$by", design.CreatedBy), ("$picture", design.Picture)).ExecuteScalar();

        public CoinShape GetShape(long id)
        {
            using SqliteDataReader reader = Command("SELECT name, created_by, size, outline FROM shapes WHERE id = $id", ("$id", id)).ExecuteReader();
            // Read is false when no row has the id, and null goes back so the caller caches
            // nothing; a NULL created_by is read back as null.
            return reader.Read()
                ? new CoinShape { Id = id, Name = reader.GetString(0), CreatedBy = reader.IsDBNull(1) ? null : reader.GetString(1), Size = (CoinSize)reader.GetInt32(2), Outline = reader.GetString(3) }
                : null;
        }

        public CoinDesign GetDesign(long id)
        {
            using SqliteDataReader reader = Command("SELECT name, created_by, picture FROM designs WHERE id = $id", ("$id", id)).ExecuteReader();
            return reader.Read()
                ? new CoinDesign { Id = id, Name = reader.GetString(0), CreatedBy = reader.IsDBNull(1) ? null : reader.GetString(1), Picture = reader.GetString(2) }
                : null;
        }

        public void Dispose() => _connection.Dispose();
    }
}
