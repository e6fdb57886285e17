/*
 * Groups an event's sections and handrecords under a scoring group number and scoring method. The
 * parameterless constructor starts both lists and EventGuid empty, and the other constructors
 * build on it.
 */
using BellaLin.Quavovio.DataConnectorClasses.SharedDTO;

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Entities;

public class ScoringGroup : EntityBase {
    public ScoringGroup()
        => (Sections, Handrecords, EventGuid) = ([], [], string.Empty);

    public ScoringGroup(string eventGuid, int scoringGroupNumber, ScoringTypes scoringType)
        : this() {
        ScoringGroupNumber = scoringGroupNumber;
        EventGuid = eventGuid;
        ScoringMethod = scoringType;
    }

    public ScoringGroup(ScoringGroupDTO scoringGroupDTO, string eventGuid)
        : this(eventGuid, scoringGroupDTO.ScoringGroupNumber, (ScoringTypes)scoringGroupDTO.ScoringMethod) {
            Name = scoringGroupDTO.Name;
    }

    public string EventGuid { get; set; }
    public int ScoringGroupNumber { get; set; }
    public string Name { get; set; }
    public ScoringTypes ScoringMethod { get; set; }
    public List<Section> Sections { get; set; }
    public List<Handrecord> Handrecords { get; set; }
}
