/*
 * Represents a player keyed by session GUID and player number, built from a DTO, a model or a
 * set-player-data queue item. Each of these routes through the (sessionGuid, playerNumberId)
 * constructor, which first runs the parameterless one. As a result every string starts empty and
 * Participations starts as an empty list.
 */
using BellaLin.Quavovio.DataConnectorClasses.SharedDTO;
using BellaLin.Quavovio3.Infrastructure.Models;
using BellaLin.Quavovio3.Infrastructure.Models.EventQueue;

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Entities;

public class Player : EntityBase {
    public const string GeneratedNumberPrefix = "*";

    public Player(PlayerDataDTO playerDataDTO)
        : this(playerDataDTO.SessionGuid, playerDataDTO.PlayerNumber) {
        // Null names and country codes are stored as empty strings, matching the defaults.
        FirstName = playerDataDTO.FirstName ?? "";
        LastName = playerDataDTO.LastName ?? "";
        CountryCode = playerDataDTO.CountryCode ?? "";
    }

    public Player(PlayerModel playerModel)
        : this(playerModel.SessionGuid, playerModel.PlayerNumberId) {
        FirstName = playerModel.FirstName ?? "";
        LastName = playerModel.LastName ?? "";
        CountryCode = playerModel.CountryCode ?? "";
    }

    public Player(SetPlayerDataEventQueueItem eventQueueItem)
        : this(eventQueueItem.SessionGuid, eventQueueItem.PlayerNumber ?? "") {
        FirstName = eventQueueItem.FirstName ?? "";
        LastName = eventQueueItem.LastName ?? "";
        // The queue item supplies no country, so CountryCode is set to empty.
        CountryCode = "";
    }

    public Player() {
        FirstName = string.Empty;
        LastName = string.Empty;
        CountryCode = string.Empty;
        SessionGuid = string.Empty;
        PlayerNumber = string.Empty;
        Participations = [];
    }

    public Player(string sessionGuid, string playerNumberId)
        : this() {
        // A null session GUID becomes empty, but a null player number throws, so PlayerNumber is
        // never null after this constructor.
        SessionGuid = sessionGuid ?? "";
        PlayerNumber = playerNumberId ?? throw new ArgumentNullException(nameof(playerNumberId));
    }

    public string SessionGuid { get; set; }
    public string PlayerNumber { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string CountryCode { get; set; }
    public B3I_Source Source { get; set; }
    public List<Participation> Participations { get; set; }
}
