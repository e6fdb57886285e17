/*
 * Builds the sample event's data transfer objects. Session nests one scoring group, and Section,
 * Table and Round build the section beneath it. Players and Participations are flat arrays tied to
 * the session only by its GUID, and the player numbers "101" to "104" link the two. Result refers
 * to table 1, round 1, board 1 with pairs 1 and 1, which is the first round that Table builds for
 * table 1.
 */
using BellaLin.Quavovio.DataConnectorClasses.SharedDTO;
using BellaLin.Quavovio3.Infrastructure.Models.EventQueue;
using BM3Infrastructure.Enums;

namespace Example;

/// <summary>
/// The event a host sends: one session, one scoring group, two-winner section "A" with two tables that play two
/// rounds of two boards (east-west pairs move up a table), and four players seated at table 1 in round 1.
/// </summary>
public static class SampleEvent
{
    /// <summary>
    /// The scoring group's number 1 must equal the ScoringGroupNumber that Section sets, since that
    /// number is all that ties the two together.
    /// </summary>
    public static SessionDTO Session(string eventGuid, string sessionGuid) => new()
    {
        EventGuid = eventGuid,
        SessionGuid = sessionGuid,
        Name = "Monday pairs",
        Year = 2026, Month = 12, Day = 13, Hour = 19, Minute = 30,
        ShowInApp = true,
        ScoringGroups = [new ScoringGroupDTO { ScoringGroupNumber = 1, ScoringMethod = 1, Name = "Open", Sections = [Section("A")] }],
    };

    private static SectionDTO Section(string letters) => new()
    {
        Letters = letters,
        ScoringGroupNumber = 1,
        Winners = 2,
        GameType = 1,
        Tables = [Table(letters, 1), Table(letters, 2)],
    };

    /// <summary>
    /// North-south pairs stay at their own table and east-west pairs change tables in round 2. For
    /// table 1 the pairs go 1 against 1, then 1 against 3 - 1 = 2. For table 2 they go 2 against 2,
    /// then 2 against 1. The 3 - tableNumber step only works for two tables.
    /// </summary>
    private static TableDTO Table(string letters, int tableNumber) => new()
    {
        TableNumber = tableNumber,
        SectionLetters = letters,
        Rounds =
        [
            Round(tableNumber, 1, tableNumber, tableNumber),
            Round(tableNumber, 2, tableNumber, 3 - tableNumber),
        ],
    };

    /// <summary>
    /// The boards follow the east-west pair, which plays boards 2p - 1 and 2p. For example,
    /// east-west pair 2 plays boards 3 and 4 both at table 2 in round 1 and at table 1 in round 2.
    /// </summary>
    private static RoundDTO Round(int tableNumber, int roundNumber, int pairNorthSouth, int pairEastWest) => new()
    {
        TableNumber = tableNumber,
        RoundNumber = roundNumber,
        PairNS = pairNorthSouth,
        PairEW = pairEastWest,
        LowBoardNumber = 2 * pairEastWest - 1,
        HighBoardNumber = 2 * pairEastWest,
    };

    /// <summary>
    /// The seat names are stored as last names, and the numbers are strings that Participations
    /// repeats.
    /// </summary>
    public static PlayerDataDTO[] Players(string sessionGuid) =>
    [
        Player(sessionGuid, "101", "Ann", "North"),
        Player(sessionGuid, "102", "Bob", "East"),
        Player(sessionGuid, "103", "Cid", "South"),
        Player(sessionGuid, "104", "Dee", "West"),
    ];

    /// <summary>
    /// Every player gets the country code "NL".
    /// </summary>
    private static PlayerDataDTO Player(string sessionGuid, string number, string firstName, string lastName) =>
        new() { SessionGuid = sessionGuid, PlayerNumber = number, FirstName = firstName, LastName = lastName, CountryCode = "NL" };

    public static ParticipationDTO[] Participations(string sessionGuid) =>
    [
        Seat(sessionGuid, "A", "101", B3I_Direction.North),
        Seat(sessionGuid, "A", "102", B3I_Direction.East),
        Seat(sessionGuid, "A", "103", B3I_Direction.South),
        Seat(sessionGuid, "A", "104", B3I_Direction.West),
    ];

    /// <summary>
    /// Every seat is at table 1 in round 1, so no seating is given for table 2 or for round 2.
    /// </summary>
    private static ParticipationDTO Seat(string sessionGuid, string sectionLetters, string number, B3I_Direction direction) => new()
    {
        SessionGuid = sessionGuid,
        SectionLetters = sectionLetters,
        TableNumber = 1,
        RoundNumber = 1,
        Direction = direction,
        PlayerNumber = number,
    };

    /// <summary>Four spades by North at table 1, round 1, board 1, making ten tricks.</summary>
    public static SaveBoardResultEventQueueItem Result() => new()
    {
        SectionLetters = "A",
        TableNumber = 1,
        RoundNumber = 1,
        BoardNumber = 1,
        ScoringSide = B3I_ScoringSide.NorthSouth,
        PairNorthSouth = 1,
        PairEastWest = 1,
        DeclarerDirection = B3I_Direction.North,
        Level = (B3I_ContractLevel)4,
        Denomination = B3I_Denomination.Spades,
        Stake = B3I_Stake.Undoubled,
        Tricks = 10,
        TimeStamp = new DateTime(2026, 12, 13, 20, 0, 0),
    };
}
