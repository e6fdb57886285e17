// Stands in for outside code: the scoring program connector's validation records (BellaLin.Quavovio.DataConnectorClasses.Entities).
namespace BellaLin.Quavovio.DataConnectorClasses.Entities;

/// <summary>A player number reported for validation.</summary>
public class PlayerData
{
    public string SessionGuid { get; set; }
    public string PlayerNumber { get; set; }
}

/// <summary>A serialized movement reported for validation.</summary>
public class MovementData
{
    public string EventGuid { get; set; }
    public string SessionGuid { get; set; }
    public int ScoringGroupId { get; set; }
    public string SectionLetters { get; set; }
    public string Data { get; set; }
}
