/*
 * Describes a section of a session: its letters, scoring group, game and winners types, and its
 * tables and settings. It also holds combi links to the sections that supply its north-south and
 * east-west pairs. CreateGraph builds the whole tree from a SectionDTO. It creates the section,
 * then for each table DTO a BridgeTable holding one NorthSouth Quavovio and a Round per round DTO.
 * Both DTO constructors copy the same section fields, but only the SectionDTO one copies
 * TimeStamp.
 */
using BellaLin.Quavovio.DataConnectorClasses.SharedDTO;
using BellaLin.Quavovio3.Infrastructure.Properties;
using BellaLin.Framework.Net5.Extensions;
using System.ComponentModel.DataAnnotations.Schema;

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Entities;

public class Section : EntityBase, ISingleIdEntity {
    /// <summary>
    /// A section made with the four-value constructor keeps these defaults, including GameTypes.MAX
    /// and WinnersType.Single.
    /// </summary>
    public Section()
        => (Tables, Settings, Letters, GameType, Winners, EventGuid) = ([], [], string.Empty, GameTypes.MAX, WinnersType.Single, "");


    public Section(string eventGuid, int sessionId, int scoringGroupNumber, string letters)
        : this() {
        Letters = letters;
        ScoringGroupNumber = scoringGroupNumber;
        SessionId = sessionId;
        EventGuid = eventGuid;
    }

    /// <summary>
    /// Creates a fully populated graph with tables, Quavovios, rounds, boards and movements.
    /// </summary>
    public static Section CreateGraph(SectionDTO sectionDTO, string eventGuid, int sessionId, int? northSouthPairsSourceSectionId = null, int? eastWestPairsSourceSectionId = null) {
        // No constructor assigns Id, so section.Id is 0 here. The tables, Quavovios and rounds
        // below are therefore created with section id 0.
        var section = new Section(sectionDTO, eventGuid, sessionId, northSouthPairsSourceSectionId, eastWestPairsSourceSectionId);
        var tables = new List<BridgeTable>();
        foreach (var tableDTO in sectionDTO.Tables) {
            var table = new BridgeTable(tableDTO, section.Id);
            // Each table gets exactly one Quavovio, for the NorthSouth direction.
            table.Quavovios.Add(new Quavovio(tableDTO, section.Id, B3I_Direction.NorthSouth));
            tables.Add(table);
            var rounds = new List<Round>();
            foreach (var roundDTO in tableDTO.Rounds) {
                // Rounds are built without mates data, so their boards carry no team-mates links.
                var round = new Round(roundDTO, section.Id);
                rounds.Add(round);
            }
            table.Rounds = rounds;
        }
        section.Tables = tables;
        return section;
    }

    public Section(SectionDTO sectionDTO, string eventGuid, int sessionId = 0, int? northSouthPairsSourceSectionId = null, int? eastWestPairsSourceSectionId = null)
        : this() {
        EventGuid = eventGuid;
        SessionId = sessionId;
        ScoringGroupNumber = sectionDTO.ScoringGroupNumber;
        Letters = sectionDTO.Letters;
        // GameType and Winners are cast from the DTO's numeric values, which must match the enums.
        GameType = (GameTypes)sectionDTO.GameType;
        Winners = (WinnersType)sectionDTO.Winners;
        KeepQuavoviosAlive = sectionDTO.KeepQuavoviosAlive;
        HasExplicitParticipations = sectionDTO.HasExplicitParticipations;
        IsCombiSection = sectionDTO.IsCombiSection;
        TimeStamp = sectionDTO.TimeStamp;
        NorthSouthPairsCombiSectionId = northSouthPairsSourceSectionId;
        EastWestPairsCombiSectionId = eastWestPairsSourceSectionId;
    }

    /// <summary>
    /// Unlike the SectionDTO constructor, this one does not copy TimeStamp, so it stays null.
    /// </summary>
    public Section(SectionUpdateDTO updatedSectionDTO, string eventGuid, int sessionId = 0, int? northSouthPairsSourceSectionId = null, int? eastWestPairsSourceSectionId = null)
        : this() {
        EventGuid = eventGuid;
        SessionId = sessionId;
        ScoringGroupNumber = updatedSectionDTO.ScoringGroupNumber;
        Letters = updatedSectionDTO.Letters;
        GameType = (GameTypes)updatedSectionDTO.GameType;
        Winners = (WinnersType)updatedSectionDTO.Winners;
        KeepQuavoviosAlive = updatedSectionDTO.KeepQuavoviosAlive;
        HasExplicitParticipations = updatedSectionDTO.HasExplicitParticipations;
        IsCombiSection = updatedSectionDTO.IsCombiSection;
        NorthSouthPairsCombiSectionId = northSouthPairsSourceSectionId;
        EastWestPairsCombiSectionId = eastWestPairsSourceSectionId;
    }

    public int Id { get; set; }
    public int SessionId { get; set; }
    public string Letters { get; set; }
    /// <summary>
    /// When no name has been set, the name is built from the Section_Name resource format with the
    /// letters. Setting the name to null brings back that built name.
    /// </summary>
    public string SectionName { get => _sectionName ?? string.Format(Resources.Section_Name, Letters); set => _sectionName = value; }
    private string _sectionName;
    public int ScoringGroupNumber { get; set; }
    public string EventGuid { get; set; }
    public WinnersType Winners { get; set; }
    public bool KeepQuavoviosAlive { get; set; }
    public bool HasExplicitParticipations { get; set; }
    public GameTypes GameType { get; set; }
    public int MovingGroupId { get; set; }
    public int? NorthSouthPairsCombiSectionId { get; set; }
    public int? EastWestPairsCombiSectionId { get; set; }
    public bool IsCombiSection { get; set; }
    /// <summary>
    /// Online when OnlineSessionGuid has content, and local when it is null or empty.
    /// </summary>
    public B3I_LocationType Location => OnlineSessionGuid.IsNullOrEmpty() ? B3I_LocationType.Local : B3I_LocationType.Online;
    public string OnlineSessionGuid { get; set; }
    public int? RoundDuration { get; set; }
    /// <summary>
    /// The DTO's time stamp; not stored, it only orders sections for combi coupling.
    /// </summary>
    [NotMapped]
    public string TimeStamp { get; set; }

    public List<BridgeTable> Tables { get; set; }
    public List<SectionQuavovioSetting> Settings { get; set; }
    public Section NorthSouthPairsCombiSection { get; set; }
    public Section EastWestPairsCombiSection { get; set; }
}
