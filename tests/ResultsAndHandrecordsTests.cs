/*
 * Exercises board-result and handrecord storage in the SQLite provider through the host's reader
 * and writer interfaces, each test starting from a fresh database. Results go in as queue items
 * built by Result, whose defaults put north-south pair 1 against east-west pair 2. They come back
 * as twinned north-south and east-west halves, which Read flattens so they can be compared. Tests
 * that need mates tables build the session themselves and call CreateEvent directly, so the round
 * fields are set before anything is stored. Handrecords are written with Deal and Cards and come
 * back as suit strings and double-dummy values.
 */
using BellaLin.Bridge.Net5.Domain;
using BellaLin.Quavovio.DataConnectorClasses.SharedDTO;
using BellaLin.Quavovio.EfSqLiteDataProvider.Context;
using BellaLin.Quavovio.EfSqLiteDataProvider.Entities;
using BellaLin.Quavovio3.Infrastructure.Interfaces;
using BellaLin.Quavovio3.Infrastructure.Models;
using BellaLin.Quavovio3.Infrastructure.Models.EventQueue;
using Example;

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Tests;

public class ResultsAndHandrecordsTests
{
    // Table 1 round 2 plays boards 3-4 with north-south pair 1 against east-west pair 2.
    private static SaveBoardResultEventQueueItem Result(int table = 1, int round = 2, int board = 3, int tricks = 9,
        B3I_ScoringSide side = B3I_ScoringSide.NorthSouth, string letters = "A") => new()
    {
        SectionLetters = letters, TableNumber = table, RoundNumber = round, BoardNumber = board, ScoringSide = side,
        PairNorthSouth = 1, PairEastWest = 2, DeclarerDirection = B3I_Direction.East, Level = (B3I_ContractLevel)3,
        Denomination = B3I_Denomination.NoTrump, Stake = B3I_Stake.Doubled, Tricks = tricks, TimeStamp = new DateTime(2026, 12, 13, 20, 0, 0),
    };

    /// <summary>
    /// Flattens each twin to board, north-south table, both pair numbers and the east-west tricks,
    /// sorted by table then board so that comparisons do not depend on the order the reader
    /// returns.
    /// </summary>
    private static List<(int Board, int Table, int NsPair, int EwPair, int Tricks)> Read(List<TwinnedBoardResult> twins) =>
        twins.Select(t => (Board: t.BoardNumber, Table: t.NorthSouthResult.TableNumberId, NsPair: t.NorthSouthResult.PairPlayer,
            EwPair: t.EastWestResult.PairPlayer, Tricks: t.EastWestResult.Tricks)).OrderBy(t => t.Table).ThenBy(t => t.Board).ToList();

    [Fact]
    public void BoardResultsAreSavedReplacedReadAndDeletedThroughTheQueue()
    {
        var (provider, _, sessionGuid) = TestDatabase.CreateSampleEvent();
        IBwsWriter writer = provider;
        IBwsReader reader = provider;

        // Both saves address table 1, round 2, board 3, so Single on the next read shows that the
        // second save replaced the first rather than adding a row; the tuple then reads 7 tricks.
        Assert.Equal(CommunicationResult.Success, writer.HandleEventQueueItem(Result(tricks: 9), false));
        Assert.Equal(CommunicationResult.Success, writer.HandleEventQueueItem(Result(tricks: 7), false));
        var twin = Assert.Single(reader.GetBoardResults("A", false, [3]));
        Assert.Equal((3, 1, 1, 2, 7), Read([twin])[0]);
        // The contract saved by the helper comes back on the east-west half.
        Assert.Equal((B3I_Direction.East, (B3I_ContractLevel)3, B3I_Denomination.NoTrump, B3I_Stake.Doubled),
            (twin.EastWestResult.DeclarerDirection, twin.EastWestResult.Level, twin.EastWestResult.Denomination, twin.EastWestResult.Stake));
        // The halves of a twin point at each other: the north-south half's Opponent is the very
        // same object as the east-west half.
        Assert.Same(twin.EastWestResult, twin.NorthSouthResult.Opponent);
        // The same twin is found by session guid and by the integer overload with 1, while 2 finds
        // nothing.
        Assert.Equal(Read([twin]), Read(reader.GetBoardResults(sessionGuid, false)));
        Assert.Equal(Read([twin]), Read(reader.GetBoardResults(1, false, [3])));
        Assert.Empty(reader.GetBoardResults(2, false, [3]));

        // Unknown section letters give SectionLettersNotFound for both a save and a delete.
        Assert.Equal(CommunicationResult.SectionLettersNotFound, writer.HandleEventQueueItem(Result(letters: "Z"), false));
        Assert.Equal(CommunicationResult.SectionLettersNotFound, writer.HandleEventQueueItem(
            new DeleteBoardResultEventQueueItem { SectionLetters = "Z", TableNumber = 1, RoundNumber = 2, BoardNumber = 3 }, false));
        Assert.Equal(CommunicationResult.Success, writer.HandleEventQueueItem(
            new DeleteBoardResultEventQueueItem { SectionLetters = "A", TableNumber = 1, RoundNumber = 2, BoardNumber = 3 }, false));
        Assert.Empty(reader.GetBoardResults("A", false, [3]));
        // A separate context, opened after the delete, also sees no BoardResults rows.
        using var context = new BcsSqLiteDataContext();
        Assert.Empty(context.BoardResults);
    }

    [Fact]
    public void ComparableResultsComeFromTheMatesBoard()
    {
        // The session is built by hand instead of through CreateSampleEvent so the mates fields
        // can be set before CreateEvent stores them; no players or seats are passed.
        var path = TestDatabase.CreateFresh();
        var eventGuid = Guid.NewGuid().ToString("N");
        var sessionGuid = Guid.NewGuid().ToString("N");
        var session = SampleEvent.Session(eventGuid, sessionGuid);
        var tables = session.ScoringGroups[0].Sections[0].Tables;
        // Teams: in round 1 both tables play boards 1-2, each the other's mates table.
        var mates = (tables[0].Rounds[0], tables[1].Rounds[0]);
        // Table 2 round 1 is moved to boards 1-2 so both tables play board 1 in the same round.
        mates.Item2.LowBoardNumber = 1;
        mates.Item2.HighBoardNumber = 2;
        (mates.Item1.MatesTableSectionLetters, mates.Item1.MatesTableTableNumber, mates.Item1.MatesTableRoundNumber) = ("A", 2, 1);
        (mates.Item2.MatesTableSectionLetters, mates.Item2.MatesTableTableNumber, mates.Item2.MatesTableRoundNumber) = ("A", 1, 1);
        var provider = new EntityFrameworkSqLiteBwsDataProvider(eventGuid, () => false, () => null);
        IBwsWriter writer = provider;
        Assert.True(writer.CreateEvent([session], path, [], [], [], [], []));

        // Positional arguments are table, round and board: board 1 in round 1 gets 10 tricks at
        // table 1 and 8 at table 2.
        Assert.Equal(CommunicationResult.Success, writer.HandleEventQueueItem(Result(1, 1, 1, tricks: 10), false));
        Assert.Equal(CommunicationResult.Success, writer.HandleEventQueueItem(Result(2, 1, 1, tricks: 8), false));

        // Passing true asks for comparable results; ordering by table puts table 1 first.
        var twins = ((IBwsReader)provider).GetBoardResults("A", true, [1]).OrderBy(t => t.NorthSouthResult.TableNumberId).ToList();
        Assert.Equal(2, twins.Count);
        // The north-south result at one table is compared with the east-west result at the mates' table.
        Assert.Equal((2, B3I_ScoringSide.EastWest, 8), (twins[0].NorthSouthResult.ComparableResult.TableNumberId,
            twins[0].NorthSouthResult.ComparableResult.ScoringSide, twins[0].NorthSouthResult.ComparableResult.Tricks));
        Assert.Equal((1, B3I_ScoringSide.NorthSouth), (twins[1].EastWestResult.ComparableResult.TableNumberId,
            twins[1].EastWestResult.ComparableResult.ScoringSide));
        // With false, ComparableResult is left null.
        Assert.All(((IBwsReader)provider).GetBoardResults("A", false, [1]), t => Assert.Null(t.NorthSouthResult.ComparableResult));
    }

    [Fact]
    public async Task ProcessedBoardsAndTopsWorkOnTheStoredResults()
    {
        var (provider, _, _) = TestDatabase.CreateSampleEvent();
        IBwsWriter writer = provider;
        IBwsReader reader = provider;
        // With no results saved yet, the highest top reads 0.
        Assert.Equal(0, reader.GetHightestTop("A"));
        // Board 1 is played at table 1 in round 1 and at table 2 in round 2.
        writer.HandleEventQueueItem(Result(1, 1, 1), false);
        writer.HandleEventQueueItem(Result(2, 2, 1), false);
        writer.HandleEventQueueItem(Result(1, 2, 3), false);

        // The list picks tables: [2] yields only board 1 at table 2 with 9 tricks, leaving out
        // board 3 from the same round, and [1, 2] yields all three results.
        Assert.Equal(new[] { (1, 2, 1, 2, 9) }, Read(await writer.ResetProcessedBoardsAsync("A", [2])));
        Assert.Equal(3, (await writer.ResetProcessedBoardsAsync("A", [1, 2])).Count);
        // Unknown letters give an empty list.
        Assert.Empty(await writer.ResetProcessedBoardsAsync("Z", [1, 2]));

        // The integer overload with 1 agrees with letters "A", while 2 and "Z" both give 0.
        Assert.Equal(2, reader.GetHightestTop("A"));
        Assert.Equal(2, reader.GetHightestTop(1));
        Assert.Equal(0, reader.GetHightestTop("Z"));
        Assert.Equal(0, reader.GetHightestTop(2));
        using (var context = new BcsSqLiteDataContext())
        {
            // Flags table 2's rows through a separate context; once they are saved, every board
            // has one live result and the top drops to 0, so flagged rows are not counted.
            foreach (var result in context.BoardResults.Where(br => br.TableNumber == 2)) result.IsDeleted = true;
            context.SaveChanges();
        }
        Assert.Equal(0, reader.GetHightestTop("A"));
    }

    [Fact]
    public void SuspicionAllayedIsStoredOnTheModelsOwnSide()
    {
        var (provider, _, _) = TestDatabase.CreateSampleEvent();
        IBwsWriter writer = provider;
        writer.HandleEventQueueItem(Result(1, 1, 1), false);
        writer.HandleEventQueueItem(Result(1, 2, 3), false);
        var twins = ((IBwsReader)provider).GetBoardResults("A", false, [1, 3]).OrderBy(t => t.BoardNumber).ToList();
        // Board 1 is allayed on its north-south side and board 3 on its east-west side.
        twins[0].NorthSouthResult.SetToSuspicionAllayed();
        twins[1].EastWestResult.SetToSuspicionAllayed();
        // This hand-built model adds nothing to the count, which stays at two.
        var unknown = new BoardResultModel(1, 0, "A", 1, 1, 2, B3I_ScoringSide.NorthSouth, B3I_Source.BWS, false);
        var saved = writer.UpdateSuspiciousContracts([twins[0].NorthSouthResult, twins[1].EastWestResult, unknown]);
        Assert.Equal((true, 2), (saved.Success, saved.NumberOfUpdatedRecords));
        var (allayed, notSuspicious) = (SuspicionLevel.SuspicionAllayed, (SuspicionLevel)0);
        // Each level is read back on the side where it was set, and the other side keeps level 0.
        Assert.Equal(new[] { (allayed, notSuspicious), (notSuspicious, allayed) },
            ((IBwsReader)provider).GetBoardResults("A", false, [1, 3]).OrderBy(t => t.BoardNumber)
                .Select(t => (t.NorthSouthResult.SuspicionLevel, t.EastWestResult.SuspicionLevel)));
    }

    [Fact]
    public void ComparableResultsComeFromMatesInAnotherSection()
    {
        var path = TestDatabase.CreateFresh();
        var eventGuid = Guid.NewGuid().ToString("N");
        var session = SampleEvent.Session(eventGuid, Guid.NewGuid().ToString("N"));
        // Two copies of the example section, lettered T and U, replace it, and the first round at
        // table 1 of each names the other as mates.
        session.ScoringGroups[0].Sections = [TestEvent.Section("T"), TestEvent.Section("U")];
        var (t, u) = (session.ScoringGroups[0].Sections[0].Tables[0].Rounds[0], session.ScoringGroups[0].Sections[1].Tables[0].Rounds[0]);
        (t.MatesTableSectionLetters, t.MatesTableTableNumber, t.MatesTableRoundNumber) = ("U", 1, 1);
        (u.MatesTableSectionLetters, u.MatesTableTableNumber, u.MatesTableRoundNumber) = ("T", 1, 1);
        var provider = new EntityFrameworkSqLiteBwsDataProvider(eventGuid, () => false, () => null);
        IBwsWriter writer = provider;
        Assert.True(writer.CreateEvent([session], path, [], [], [], [], []));
        // The same table, round and board gets 10 tricks in T and 8 in U.
        writer.HandleEventQueueItem(Result(1, 1, 1, tricks: 10, letters: "T"), false);
        writer.HandleEventQueueItem(Result(1, 1, 1, tricks: 8, letters: "U"), false);

        var twin = Assert.Single(((IBwsReader)provider).GetBoardResults("T", true, [1, 2]));
        // The comparable result comes from section U with its 8 tricks.
        Assert.Equal(("U", 8), (twin.NorthSouthResult.ComparableResult.SectionLetterId, twin.NorthSouthResult.ComparableResult.Tricks));
    }

    [Fact]
    public void OnlyTheBoardsAskedForAreRead()
    {
        var (provider, _, _) = TestDatabase.CreateSampleEvent();
        IBwsReader reader = provider;
        ((IBwsWriter)provider).HandleEventQueueItem(Result(1, 1, 1), false);
        ((IBwsWriter)provider).HandleEventQueueItem(Result(1, 2, 3), false);
        // Only the listed boards come back, through both the letters and the integer overloads,
        // while null returns both saved results.
        Assert.Equal([1], reader.GetBoardResults("A", false, [1]).Select(t => t.BoardNumber));
        Assert.Equal([3], reader.GetBoardResults(1, false, [3]).Select(t => t.BoardNumber));
        Assert.Equal(2, reader.GetBoardResults("A", false, null).Count);
    }

    // Ranks 2 to 14 (Ace) are the bits 0 to 12 of a holding.
    private static SuitHolding Cards(params int[] ranks) => (SuitHolding)ranks.Sum(rank => 1 << (rank - 2));

    /// <summary>
    /// Every optimal trick count takes the given value except West no-trump, which is always 3;
    /// East hearts are always 10 and 2.
    /// </summary>
    private static BridgeHandrecord Deal(int board, SuitHolding northSpades, int? tricks = null) => new()
    {
        BoardNumber = board,
        NorthSpades = northSpades,
        EastHearts = Cards(10, 2),
        OptimalTricksNorthSpades = tricks, OptimalTricksNorthHearts = tricks, OptimalTricksNorthDiamonds = tricks, OptimalTricksNorthClubs = tricks,
        OptimalTricksNorthNoTrump = tricks, OptimalTricksEastSpades = tricks, OptimalTricksEastHearts = tricks, OptimalTricksEastDiamonds = tricks,
        OptimalTricksEastClubs = tricks, OptimalTricksEastNoTrump = tricks, OptimalTricksSouthSpades = tricks, OptimalTricksSouthHearts = tricks,
        OptimalTricksSouthDiamonds = tricks, OptimalTricksSouthClubs = tricks, OptimalTricksSouthNoTrump = tricks, OptimalTricksWestSpades = tricks,
        OptimalTricksWestHearts = tricks, OptimalTricksWestDiamonds = tricks, OptimalTricksWestClubs = tricks, OptimalTricksWestNoTrump = 3,
    };

    [Fact]
    public void HandrecordsAreStoredUpdatedSetDeletedAndRead()
    {
        var (provider, _, _) = TestDatabase.CreateSampleEvent();
        IBwsWriter writer = provider;
        IBwsReader reader = provider;

        // Three deals covering two boards give two updated records, since both board 2 entries
        // address the same record.
        var saved = writer.AddOrUpdateHandrecords(["A"], [Deal(1, Cards(14)), Deal(2, Cards(13)), Deal(2, Cards(13))], B3I_Source.ScoringProgram);
        Assert.Equal((true, 2), (saved.Success, saved.NumberOfUpdatedRecords));
        // Saving board 1 again replaces its north spades with ace-jack and sets its optimal tricks
        // to 9.
        writer.AddOrUpdateHandrecords(["A"], [Deal(1, Cards(14, 11), 9)], B3I_Source.ScoringProgram);

        var board1 = Assert.Single(reader.GetHandrecords("A", [1], false));
        // Holdings come back as strings, ace-jack as "AJ" and 10-2 as "102"; this read leaves the
        // double-dummy field at NoDoubleDummyValue even though board 1 has 9 optimal tricks.
        Assert.Equal((1, 1, "AJ", "102", Handrecord.NoDoubleDummyValue), (board1.ScoringGroupId, board1.BoardNumberId, board1.NorthSpades, board1.EastHearts, board1.dd_NorthSpades));
        var evaluated = Assert.Single(reader.GetHandEvaluations("A", [1]));
        // The evaluation read does carry the double-dummy values, including the fixed 3 for West
        // no-trump.
        Assert.Equal((9, 9, 3), (evaluated.dd_NorthSpades, evaluated.dd_SouthClubs, evaluated.dd_WestNoTrump));
        Assert.Equal(new[] { (1, "AJ"), (2, "K") }, reader.GetHandrecordsForSection("A", false, false).OrderBy(hr => hr.BoardNumberId).Select(hr => (hr.BoardNumberId, hr.NorthSpades)));
        // Unknown letters return no handrecords.
        Assert.Empty(reader.GetHandrecords("Z", [1], false));

        // Queue items that address a board by scoring group answer Acknowledged rather than
        // Success: board 2 becomes the queen, board 3 is added and board 1 is deleted.
        Assert.Equal(CommunicationResult.Acknowledged, writer.HandleEventQueueItem(
            new SetHandRecordBoardEventQueueItem { ScoringGroupId = 1, BoardNumber = 2, HandRecord = Deal(2, Cards(12)) }, false));
        Assert.Equal(CommunicationResult.Acknowledged, writer.HandleEventQueueItem(
            new SetHandRecordBoardEventQueueItem { ScoringGroupId = 1, BoardNumber = 3, HandRecord = Deal(3, Cards(9)) }, false));
        Assert.Equal(CommunicationResult.Acknowledged, writer.HandleEventQueueItem(
            new DeleteHandRecordBoardEventQueueItem { ScoringGroupId = 1, BoardNumber = 1 }, false));
        Assert.Equal(new[] { (2, "Q"), (3, "9") }, reader.GetHandrecordsForSection("A", false, false).OrderBy(hr => hr.BoardNumberId).Select(hr => (hr.BoardNumberId, hr.NorthSpades)));
        // Deleting board 1 a second time answers AnotherError.
        Assert.Equal(CommunicationResult.AnotherError, writer.HandleEventQueueItem(
            new DeleteHandRecordBoardEventQueueItem { ScoringGroupId = 1, BoardNumber = 1 }, false));

        // After DeleteHandrecords nothing is read for the section, even with the second argument
        // set to true.
        writer.DeleteHandrecords();
        Assert.Empty(reader.GetHandrecordsForSection("A", true, false));
    }
}
