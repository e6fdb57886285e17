/*
 * Wraps a MovementData record as a row awaiting validation. It copies the event and session GUIDs,
 * scoring group, section letters and serialized payload, and Processed starts false.
 */
using BellaLin.Quavovio.DataConnectorClasses.Entities;

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Entities;

public class MovementValidationData : EntityBase {
    public MovementValidationData() { }

    public MovementValidationData(MovementData data)
        : this() {
        EventGuid = data.EventGuid;
        SessionGuid = data.SessionGuid;
        // The incoming ScoringGroupId is stored under the name ScoringGroupNumber.
        ScoringGroupNumber = data.ScoringGroupId;
        SectionLetters = data.SectionLetters;
        SerializedData = data.Data;
    }

    public int Id { get; set; }
    public string EventGuid { get; set; }
    public string SessionGuid { get; set; }
    public int ScoringGroupNumber { get; set; }
    public string SectionLetters { get; set; }
    public string SerializedData { get; set; }
    public bool Processed { get; set; }
}
