using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using Npgsql;

namespace FASTER.Application.Common
{
    /// <summary>
    /// Runs SQL against the FASTER database of the configuration file; values go as parameters @p0, @p1, ...
    /// </summary>
    public static class Database
    {
        public static NpgsqlConnection Open()
        {
            NpgsqlConnection connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["FASTER"].ConnectionString);
            connection.Open();
            return connection;
        }

        public static NpgsqlCommand Command(NpgsqlConnection connection, string sql, params object[] values)
        {
            NpgsqlCommand command = new NpgsqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
            }
            return command;
        }

        /// <summary>
        /// Reads every row, each made into an object by map
        /// </summary>
        public static List<T> Query<T>(string sql, Func<IDataRecord, T> map, params object[] values)
        {
            List<T> rows = new List<T>();
            using (NpgsqlConnection connection = Open())
            using (NpgsqlDataReader reader = Command(connection, sql, values).ExecuteReader())
            {
                while (reader.Read())
                {
                    rows.Add(map(reader));
                }
            }
            return rows;
        }

        /// <summary>
        /// Reads the first row; none fails with the given message
        /// </summary>
        public static T Single<T>(string sql, string missingMessage, Func<IDataRecord, T> map, params object[] values)
        {
            List<T> rows = Query(sql, map, values);
            if (rows.Count == 0)
            {
                throw new InvalidOperationException(missingMessage);
            }
            return rows[0];
        }
    }
}
