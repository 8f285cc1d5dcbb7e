/*
 * Keeps the user database in a SQLite file under the per-user application data folder.
 * Constructing the helper creates the folder, the file and the Users and UserSettings tables, and
 * adds the LastUsedUsername column to UserSettings tables that lack it. Each query helper opens a
 * new connection, runs one optionally parameterized command and disposes both, so no connection is
 * shared between calls. GetConnection hands out an unopened connection that the caller opens and
 * disposes.
 */
using System;
using System.IO;
using System.Data.SQLite;
using DataAcquisition.Helpers;

namespace DataAcquisition.Services.Database
{
    public class DatabaseHelper : IDatabaseHelper
    {
        private readonly string _databasePath;
        private readonly string _connectionString;

        public DatabaseHelper()
        {
            // Environment.SpecialFolder.ApplicationData resolves per Windows user, so each account
            // gets its own users.db.
            string appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DataAcquisition");
            if (!Directory.Exists(appData))
            {
                Directory.CreateDirectory(appData);
            }

            _databasePath = Path.Combine(appData, "users.db");
            // Version=3 selects the SQLite 3 file format in the System.Data.SQLite connection
            // string.
            _connectionString = $"Data Source={_databasePath};Version=3;";

            // Schema setup runs inside the constructor, so a failure creating the tables surfaces
            // as an exception from new DatabaseHelper(); only the column migration step swallows
            // its errors.
            InitializeDatabase();
        }

        public void InitializeDatabase()
        {
            if (!File.Exists(_databasePath))
            {
                SQLiteConnection.CreateFile(_databasePath);
            }

            using (var conn = GetConnection())
            {
                conn.Open();

                // Email is UNIQUE but Username is not, so inserting a second row with the same
                // email fails with a constraint error while duplicate usernames are accepted.
                string createUsersTable = @"
        CREATE TABLE IF NOT EXISTS Users (
            Id INTEGER PRIMARY KEY AUTOINCREMENT,
            Email TEXT NOT NULL UNIQUE,
            Username TEXT NOT NULL,
            PasswordHash TEXT NOT NULL,
            Title TEXT,
            LastLogin DATETIME,
            CreatedAt DATETIME DEFAULT CURRENT_TIMESTAMP
        )";

                // RememberMe defaults to 1 and Theme to 'Dark' for rows inserted without those
                // columns.
                string createSettingsTable = @"
        CREATE TABLE IF NOT EXISTS UserSettings (
            Id INTEGER PRIMARY KEY AUTOINCREMENT,
            UserId INTEGER,
            RememberMe BOOLEAN DEFAULT 1,
            LastUsedEmail TEXT,
            LastUsedUsername TEXT, -- AJOUTÉ: Nouvelle colonne
            Theme TEXT DEFAULT 'Dark',
            FOREIGN KEY (UserId) REFERENCES Users(Id)
        )";

                using (var cmd = new SQLiteCommand(createUsersTable, conn))
                {
                    cmd.ExecuteNonQuery();
                }

                using (var cmd = new SQLiteCommand(createSettingsTable, conn))
                {
                    cmd.ExecuteNonQuery();
                }

                // Ajouter colonne LastUsedUsername si elle n'existe pas (migration)
                try
                {
                    using (var checkCmd = new SQLiteCommand(@"
            SELECT COUNT(*)
            FROM pragma_table_info('UserSettings')
            WHERE name = 'LastUsedUsername'", conn))
                    {
                        int columnExists = Convert.ToInt32(checkCmd.ExecuteScalar());
                        if (columnExists == 0)
                        {
                            using (var alterCmd = new SQLiteCommand(
                                "ALTER TABLE UserSettings ADD COLUMN LastUsedUsername TEXT", conn))
                            {
                                alterCmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed check or ALTER is logged and ignored, so construction still
                    // completes.
                    DebugHelper.LogException("DatabaseHelper", ex, "Erreur vérification colonne");
                }
            }
        }

        public SQLiteConnection GetConnection()
        {
            // Each call creates a fresh, unopened connection owned by the caller.
            return new SQLiteConnection(_connectionString);
        }

        public void ExecuteNonQuery(string query, params SQLiteParameter[] parameters)
        {
            using (var conn = GetConnection())
            {
                conn.Open();
                using (var cmd = new SQLiteCommand(query, conn))
                {
                    // The params array is null only when a caller passes null explicitly; with no
                    // arguments it is empty and AddRange adds nothing.
                    if (parameters != null)
                    {
                        cmd.Parameters.AddRange(parameters);
                    }
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public object ExecuteScalar(string query, params SQLiteParameter[] parameters)
        {
            using (var conn = GetConnection())
            {
                conn.Open();
                using (var cmd = new SQLiteCommand(query, conn))
                {
                    if (parameters != null)
                    {
                        cmd.Parameters.AddRange(parameters);
                    }
                    // Returns the first column of the first row, or null when the query yields no
                    // rows.
                    return cmd.ExecuteScalar();
                }
            }
        }
    }
}
