// Part of the Global server stand-in (stubs/GlobalServer): its access to a company database on the SQL
// Server stand-in. Values always go as parameters (@p0, @p1, ... in the order given).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Global_Srv
{
    internal sealed class Db
    {
        private readonly string m_connectionString;

        public Db(string connectionString)
        {
            m_connectionString = connectionString;
        }

        public List<Dictionary<string, object>> Query(string sql, params object[] values)
        {
            using (var connection = new SqlConnection(m_connectionString))
            {
                connection.Open();
                return Query(connection, null, sql, values);
            }
        }

        public Dictionary<string, object> Row(string sql, params object[] values)
        {
            var rows = Query(sql, values);
            return rows.Count > 0 ? rows[0] : null;
        }

        public object Scalar(string sql, params object[] values)
        {
            using (var connection = new SqlConnection(m_connectionString))
            {
                connection.Open();
                using (var command = Command(connection, null, sql, values))
                {
                    var value = command.ExecuteScalar();
                    return value == DBNull.Value ? null : value;
                }
            }
        }

        /// <summary>Runs the statements in one transaction; each item is a statement and its values.</summary>
        public void Execute(IEnumerable<KeyValuePair<string, object[]>> statements)
        {
            using (var connection = new SqlConnection(m_connectionString))
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    foreach (var statement in statements)
                    {
                        using (var command = Command(connection, transaction, statement.Key, statement.Value))
                            command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
            }
        }

        public void Execute(string sql, params object[] values) =>
            Execute(new[] { new KeyValuePair<string, object[]>(sql, values) });

        private static List<Dictionary<string, object>> Query(SqlConnection connection, SqlTransaction transaction, string sql, object[] values)
        {
            var rows = new List<Dictionary<string, object>>();
            using (var command = Command(connection, transaction, sql, values))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < reader.FieldCount; i++)
                        row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    rows.Add(row);
                }
            }
            return rows;
        }

        private static SqlCommand Command(SqlConnection connection, SqlTransaction transaction, string sql, object[] values)
        {
            var command = new SqlCommand(sql, connection, transaction);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return command;
        }
    }
}
