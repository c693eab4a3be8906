using System.Data;
using Microsoft.Data.Sqlite;
using UnityEngine;

namespace stick.dao
{
    /// <summary>
    /// The game database in the persistent data folder, where LoadingUI copies it. Server owns
    /// one and closes it through closeDB.
    /// </summary>
    public class SQLOperator
    {
        private SqliteConnection _connection;

        public SQLOperator()
        {
            string dbpath = Application.persistentDataPath + "/stickwar.db";
            // Without pooling, closeDB really lets the file go.
            _connection = new SqliteConnection("Data Source=" + dbpath + ";Pooling=False");
            _connection.Open();
        }

        /// <summary>
        /// The caller reads and disposes the reader.
        /// </summary>
        public IDataReader executeQuerySQL(string sql)
        {
            SqliteCommand command = _connection.CreateCommand();
            command.CommandText = sql;
            return command.ExecuteReader();
        }

        /// <summary>
        /// Returns the count of changed rows.
        /// </summary>
        public int executeUpdateSQL(string sql)
        {
            using (SqliteCommand command = _connection.CreateCommand())
            {
                command.CommandText = sql;
                return command.ExecuteNonQuery();
            }
        }

        public void closeDB()
        {
            _connection.Close();
        }
    }
}
