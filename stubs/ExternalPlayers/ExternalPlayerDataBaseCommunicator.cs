// Stands in for outside code: the external player register (BellaLin.Quavovio3.DapperGeneralSupport).
using System.Globalization;
using BellaLin.Quavovio3.Infrastructure.Models;
using BM3Infrastructure.Enums;
using Microsoft.Data.Sqlite;

namespace BellaLin.Quavovio3.DapperGeneralSupport;

/// <summary>Read access to a register of known players outside the event database.</summary>
public interface IExternalPlayerDataCommunication
{
    /// <summary>The player with that number, or null when unknown or no register is available.</summary>
    PlayerModel GetPlayer(int playerNumber);

    /// <summary>All players of the register by number; empty when no register is available.</summary>
    List<PlayerModel> GetPlayers();
}

/// <summary>
/// Reads the register from a plain SQLite file with one table
/// <c>Players(PlayerNumber INTEGER PRIMARY KEY, FirstName TEXT, LastName TEXT, CountryCode TEXT)</c>.
/// The file is opened read-only for each call and not kept open.
/// </summary>
public class ExternalPlayerDataBaseCommunicator : IExternalPlayerDataCommunication
{
    private const string SelectColumns = "SELECT PlayerNumber, FirstName, LastName, CountryCode FROM Players";

    private readonly Func<string> _getExternalPlayerDataFilePath;

    /// <param name="getExternalPlayerDataFilePath">Gives the register's file path; asked again on every lookup.</param>
    public ExternalPlayerDataBaseCommunicator(Func<string> getExternalPlayerDataFilePath)
    {
        _getExternalPlayerDataFilePath = getExternalPlayerDataFilePath;
    }

    public PlayerModel GetPlayer(int playerNumber)
    {
        using var connection = OpenRegister();
        if (connection == null)
        {
            return null;
        }
        using var command = connection.CreateCommand();
        command.CommandText = SelectColumns + " WHERE PlayerNumber = $number";
        command.Parameters.AddWithValue("$number", playerNumber);
        using var reader = command.ExecuteReader();
        return reader.Read() ? ToPlayerModel(reader) : null;
    }

    public List<PlayerModel> GetPlayers()
    {
        var players = new List<PlayerModel>();
        using var connection = OpenRegister();
        if (connection == null)
        {
            return players;
        }
        using var command = connection.CreateCommand();
        command.CommandText = SelectColumns + " ORDER BY PlayerNumber";
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            players.Add(ToPlayerModel(reader));
        }
        return players;
    }

    /// <summary>An open read-only connection, or null when no path is set or the file does not exist.</summary>
    private SqliteConnection OpenRegister()
    {
        var path = _getExternalPlayerDataFilePath();
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            return null;
        }
        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = path,
            Mode = SqliteOpenMode.ReadOnly,
            Pooling = false,
        };
        var connection = new SqliteConnection(builder.ToString());
        try
        {
            connection.Open();
            return connection;
        }
        catch
        {
            connection.Dispose();
            throw;
        }
    }

    private static PlayerModel ToPlayerModel(SqliteDataReader reader) =>
        new(reader.GetInt64(0).ToString(CultureInfo.InvariantCulture), B3I_Source.PlayerInformation)
        {
            FirstName = reader.IsDBNull(1) ? "" : reader.GetString(1),
            LastName = reader.IsDBNull(2) ? "" : reader.GetString(2),
            CountryCode = reader.IsDBNull(3) ? "" : reader.GetString(3),
        };
}
