// Stands in for outside code: the maker's framework library (BellaLin.Framework.Net5).
using BellaLin.Framework.Net5.IO;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace BellaLin.Framework.Net5.DatabaseWork.EfCore9;

public static class MigrationHelper
{
    /// <summary>
    /// Opens the (unopened) connection and reads from it; true when the database is readable with the
    /// connection's key, false otherwise. The caller keeps ownership of the connection.
    /// </summary>
    public static bool PrepareMigrateDataContext(SqliteConnection connection)
    {
        try
        {
            FileExtensions.EnsureBaseDirectory(new SqliteConnectionStringBuilder(connection.ConnectionString).DataSource);
            if (connection.State != System.Data.ConnectionState.Open)
            {
                connection.Open();
            }
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT count(*) FROM sqlite_master";
            command.ExecuteScalar();
            return true;
        }
        catch (Exception exception) when (exception is SqliteException or IOException or UnauthorizedAccessException)
        {
            connection.Close();
            return false;
        }
    }

    public static void Migrate(DbContext context) => context.Database.Migrate();
}
