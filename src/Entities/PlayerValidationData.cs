/*
 * Keeps the session GUID and player number of a PlayerData record as a row for validation. The
 * parameterless constructor leaves both null.
 */
using BellaLin.Quavovio.DataConnectorClasses.Entities;

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Entities;

public class PlayerValidationData : EntityBase {
    public PlayerValidationData() { }

    public PlayerValidationData(PlayerData playerData)
        : this() {
        SessionGuid = playerData.SessionGuid;
        PlayerNumber = playerData.PlayerNumber;
    }

    public string SessionGuid { get; set; }
    public string PlayerNumber { get; set; }
}
