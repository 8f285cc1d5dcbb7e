/*
 * Abstraction over SQLite access, implemented by DatabaseHelper: schema setup, raw connections,
 * and one-shot parameterized commands.
 */
using System.Data.SQLite;

namespace DataAcquisition.Services.Database
{
    public interface IDatabaseHelper
    {
        void InitializeDatabase();
        SQLiteConnection GetConnection();
        void ExecuteNonQuery(string query, params SQLiteParameter[] parameters);
        object ExecuteScalar(string query, params SQLiteParameter[] parameters);
    }
}
