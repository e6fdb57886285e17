/*
 * Drives the data provider through its writer, reader, table-management and local-event interfaces
 * against a freshly created database, then reads every change back. Covered are per-section device
 * settings, keep-alive and shut-down flags, connect and disconnect queue items, device connection
 * modes, TD calls, cloud-upload marks and hybrid-play marks. Most tests build the sample event
 * through TestDatabase and inspect devices through the Quavovios helper, which reloads the full
 * session each time it is called. Many assertions pin exact return values, because these separate
 * "changed", "already set" and "unknown section" outcomes.
 */
using BellaLin.Quavovio.DataConnectorClasses.SharedDTO;
using BellaLin.Quavovio.EfSqLiteDataProvider.Context;
using BellaLin.Quavovio.EfSqLiteDataProvider.Entities;
using BellaLin.Quavovio3.Infrastructure.Interfaces;
using BellaLin.Quavovio3.Infrastructure.Models;
using BellaLin.Quavovio3.Infrastructure.Models.EventQueue;
using Example;

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Tests;

public class DevicesAndSettingsTests
{
    [Fact]
    public void SectionSettingsKeepAliveAndShutDownAreStoredAndReadBack()
    {
        var path = TestDatabase.CreateFresh();
        var eventGuid = Guid.NewGuid().ToString("N");
        // The provider gets fixed delegate results (false and null), so its behaviour here does
        // not depend on anything outside the test.
        var provider = new EntityFrameworkSqLiteBwsDataProvider(eventGuid, () => false, () => null);
        IBwsWriter writer = provider;
        IBwsReader reader = provider;
        // AutoShutDownBPC is only given in the BM2 settings passed to CreateEvent, so the next
        // line shows it is stored and read back.
        Assert.True(writer.CreateEvent([SampleEvent.Session(eventGuid, "S1")], path, SampleEvent.Players("S1"), [], [],
            [new Quavovio2SettingsDTO { SectionLetters = "A", AutoShutDownBPC = true }], []));
        Assert.True(reader.AutoShutDownBPC());

        var bm2 = writer.AddOrUpdateQuavovio2Settings([new Quavovio2SettingsDTO
            { SectionLetters = "A", BM2PINcode = "1234", MaximumResults = 8, BM2ScoreRecap = true, BM2AutoShowScoreRecap = true }]);
        Assert.True(bm2.Success);
        // The update count is pinned at 50 for the BM2 settings of a single section.
        Assert.Equal(50, bm2.NumberOfUpdatedRecords);
        var bm3 = new Quavovio3SettingsDTO { SectionLetters = "A", BM3PINcode = "99", BM3ScreenDimMode = 5 };
        // Settings for Z, a letter the event lacks, are sent along with A's, and the call still
        // reports 26 updated records.
        Assert.Equal(26, writer.AddOrUpdateQuavovio3Settings([bm3, new Quavovio3SettingsDTO { SectionLetters = "Z" }]).NumberOfUpdatedRecords);
        // The same DTO is sent again with a new PIN; the later read returns "77", so the existing
        // settings were overwritten.
        bm3.BM3PINcode = "77";
        Assert.True(writer.AddOrUpdateQuavovio3Settings([bm3]).Success);

        var a2 = reader.GetQuavovio2SettingsDictionary(["A", "Z"]);
        // Z has no stored BM2 settings and gets no entry in the dictionary.
        Assert.Equal(["A"], a2.Keys);
        Assert.Equal("1234", a2["A"]["BM2PINcode"]);
        Assert.Equal("8", a2["A"]["MaximumResults"]);
        // With BM2ScoreRecap and BM2AutoShowScoreRecap both true, the dictionary holds one
        // ScoreRecapOption entry: the integer text of Bm2ScoreRecapOption.Auto.
        Assert.Equal(((int)Bm2ScoreRecapOption.Auto).ToString(), a2["A"]["ScoreRecapOption"]);
        // waitingForMovement is not a BM2 key; it appears only in the BM3 dictionary below.
        Assert.False(a2["A"].ContainsKey("waitingForMovement"));
        // A null list asks for every section's BM3 settings.
        var a3 = reader.GetQuavovio3SettingsDictionary(null)["A"];
        Assert.Equal(27, a3.Count);
        // BM3 keys differ from the DTO property names: BM3PINcode is read back as tdPinCode and
        // BM3ScreenDimMode as dimMode.
        Assert.Equal("77", a3["tdPinCode"]);
        Assert.Equal("5", a3["dimMode"]);
        // Before keep-alive is set, waitingForMovement reads NoKeepAlive.
        Assert.Equal("NoKeepAlive", a3["waitingForMovement"]);

        // The first element is true for a known section, and the second is true only when the flag
        // actually changed; repeating the call gives (true, false), and the unknown Z gives
        // (false, false).
        Assert.Equal((true, true), writer.SetKeepQuavoviosAlive("A", true));
        Assert.Equal((true, false), writer.SetKeepQuavoviosAlive("A", true));
        Assert.Equal((false, false), writer.SetKeepQuavoviosAlive("Z", true));
        // One keep-alive call is visible in three places: the BM3 setting, every table of the
        // section and every device.
        Assert.Equal("KeepAlive", reader.GetQuavovio3SettingsDictionary(["A"])["A"]["waitingForMovement"]);
        Assert.All(reader.GetAllTables("A"), table => Assert.True(table.KeepQuavoviosAlive));
        Assert.All(Quavovios(reader, "S1"), quavovio => Assert.True(quavovio.KeepAlive));

        Assert.False(reader.IsCloseRequested());
        using (var context = new BcsSqLiteDataContext())
        {
            // The shut-down flag is set by a separate context straight in the database, and the
            // reader still reports it on the next call.
            context.EventSettings.Single(setting => setting.EventGuid == eventGuid).ShutDownNow = true;
            context.SaveChanges();
        }
        Assert.True(reader.IsCloseRequested());
        // Clearing the close request leaves the AutoShutDownBPC setting untouched.
        writer.ClearCloseRequest();
        Assert.False(reader.IsCloseRequested());
        Assert.True(reader.AutoShutDownBPC());
    }

    [Fact]
    public async Task QueueItemsAndTableManagementSetTheTablesQuavovios()
    {
        var (provider, _, sessionGuid) = TestDatabase.CreateSampleEvent();
        IBwsWriter writer = provider;
        ITableManagement tables = provider;
        // Device reloads the full session on every call, so each assertion sees the stored state,
        // not a cached object.
        QuavovioModel Device(int table) => Quavovios(provider, sessionGuid).Single(q => q.TableNumberId == table);

        // Connecting table 1 changes only table 1's device; table 2 stays disconnected.
        Assert.Equal(CommunicationResult.DataAdded, writer.HandleEventQueueItem(new ConnectEventQueueItem { SectionLetters = "A", TableNumber = 1 }, false));
        Assert.True(Device(1).ConnectedState);
        Assert.False(Device(2).ConnectedState);
        // A disconnect also reports DataAdded.
        Assert.Equal(CommunicationResult.DataAdded, writer.HandleEventQueueItem(new DisconnectEventQueueItem { SectionLetters = "A", TableNumber = 1 }, false));
        Assert.False(Device(1).ConnectedState);

        writer.HandleEventQueueItem(new ConnectEventQueueItem { SectionLetters = "A", TableNumber = 1 }, false);
        writer.HandleEventQueueItem(new ConnectEventQueueItem { SectionLetters = "A", TableNumber = 2 }, false);
        // Both tables are connected first, so the log-off visibly clears the ConnectedState of
        // every table in the list.
        Assert.Equal(ResultCode.Success, await tables.LogOffTablesAsync("A", [1, 2]));
        Assert.False(Device(1).ConnectedState || Device(2).ConnectedState);

        // Only table 1 is set offline; table 2 keeps its Auto mode.
        Assert.Equal(ResultCode.RC_Ok, await tables.SetQuavovioToOffline("A", 1));
        Assert.Equal(QuavovioModel.ConnectionMode.Offline, Device(1).Mode);
        Assert.Equal(QuavovioModel.ConnectionMode.Auto, Device(2).Mode);
        // The reset leaves table 1 in Hybrid mode, not in the Auto mode table 2 was created with.
        Assert.Equal(ResultCode.RC_Ok, await tables.ResetQuavovioConnectionMode("A", 1));
        Assert.Equal(QuavovioModel.ConnectionMode.Hybrid, Device(1).Mode);
    }

    [Fact]
    public async Task TdCallsAreStoredReadFromAnIdAndResetByTable()
    {
        var (provider, _, sessionGuid) = TestDatabase.CreateSampleEvent();
        IBwsWriter writer = provider;
        IBwsReader reader = provider;
        ITableManagement tables = provider;
        // Table 1 gets a second device, facing East-West; the call below comes from the North-South one.
        var model = reader.GetFullSession(sessionGuid, false);
        model.Sessions[0].Sections[0].Tables.Single(t => t.TableNumberId == 1).Quavovios.Add(
            new QuavovioModel(QuavovioModel.ConnectionMode.Auto, false) { SectionLetterId = "A", TableNumberId = 1, Direction = B3I_Direction.Ew });
        // The changed model is turned back into entities and stored through CreateEvent, so table
        // 1 ends up with two devices.
        Assert.True(provider.CreateEvent(new ModelToEntityConverter().Convert(model)));
        var item = new CallTDEventQueueItem { SectionLetters = "A", TableNumber = 1, RoundNumber = 1,
            QuavovioDirection = B3I_Direction.NorthSouth, TimeStamp = new DateTime(2026, 12, 13, 20, 0, 0) };
        // The same call item is handled twice and acknowledged both times, yet only one TD call is
        // stored while it is open.
        Assert.Equal(CommunicationResult.Acknowledged, writer.HandleEventQueueItem(item, false));
        Assert.Equal(CommunicationResult.Acknowledged, writer.HandleEventQueueItem(item, false));
        Assert.Single(reader.GetFullSession(sessionGuid, false).TDCalls);
        // The call is attached only to the device facing the item's QuavovioDirection; the
        // East-West device of the same table gets none.
        Assert.Equal([(B3I_Direction.NorthSouth, 1), (B3I_Direction.Ew, 0)], Quavovios(reader, sessionGuid)
            .Where(q => q.TableNumberId == 1).Select(q => (q.Direction, q.TDCalls.Count)).OrderBy(d => d.Direction));
        var call = new TDCallModel { SectionLetterId = "A", TableNumberId = 2, RoundId = 2, Direction = B3I_Direction.NorthSouth, Timestamp = 5 };
        // A model with Id 0 is inserted, and the new id is written back to call.Id, which the
        // checks below compare.
        Assert.Equal(ResultCode.Success, await tables.InsertOrUpdateTDCallAsync(call));

        // Calls come back in id order, and only those whose id is above the given one; passing 0
        // returns all of them.
        var calls = reader.GetTDCallsFromId(0);
        Assert.Equal(2, calls.Count);
        // A call from a queue item stores the item's TimeStamp as ticks and starts with status
        // Started.
        Assert.Equal(("A", 1, 1, item.TimeStamp.Ticks, TDCallStatus.Started), (calls[0].SectionLetterId, calls[0].TableNumberId, calls[0].RoundId, calls[0].Timestamp, calls[0].Status));
        Assert.Equal((call.Id, 2, 2, 5L), (calls[1].Id, calls[1].TableNumberId, calls[1].RoundId, calls[1].Timestamp));
        Assert.True(call.Id > calls[0].Id);
        // Starting from the first call's id returns only the later call, so the given id itself is
        // not included.
        Assert.Equal([call.Id], reader.GetTDCallsFromId(calls[0].Id).Select(c => c.Id));

        call.Status = TDCallStatus.Cancelled;
        // The same model, now carrying its id, updates the stored call instead of inserting a
        // second one.
        Assert.Equal(ResultCode.Success, await tables.InsertOrUpdateTDCallAsync(call));
        // An id with no stored call is refused with UnknownItemRequested rather than inserted.
        Assert.Equal(ResultCode.UnknownItemRequested, await tables.InsertOrUpdateTDCallAsync(new TDCallModel { Id = 999, SectionLetterId = "A" }));
        Assert.Equal(ResultCode.Success, await tables.ResetTDCallAsync("A", 1));
        // Resetting table 1 marks only its call DeletedByTD; table 2's Cancelled call is left
        // alone.
        Assert.Equal([TDCallStatus.DeletedByTD, TDCallStatus.Cancelled], reader.GetTDCallsFromId(0).Select(c => c.Status));
    }

    [Fact]
    public async Task LoggingOffATableLeavesTheOtherTablesConnected()
    {
        var (provider, _, sessionGuid) = TestDatabase.CreateSampleEvent();
        IBwsWriter writer = provider;
        writer.HandleEventQueueItem(new ConnectEventQueueItem { SectionLetters = "A", TableNumber = 1 }, false);
        writer.HandleEventQueueItem(new ConnectEventQueueItem { SectionLetters = "A", TableNumber = 2 }, false);
        Assert.Equal(ResultCode.Success, await ((ITableManagement)provider).LogOffTablesAsync("A", [1]));
        // Only table 1 is listed, so only its device drops its connection.
        Assert.Equal([false, true], Quavovios(provider, sessionGuid).OrderBy(q => q.TableNumberId).Select(q => q.ConnectedState));
    }

    [Fact]
    public async Task ATableCallsTheTdAgainAfterTheTdResetItsCall()
    {
        var (provider, _, _) = TestDatabase.CreateSampleEvent();
        IBwsWriter writer = provider;
        var item = new CallTDEventQueueItem { SectionLetters = "A", TableNumber = 2, RoundNumber = 1, QuavovioDirection = B3I_Direction.NorthSouth };
        writer.HandleEventQueueItem(item, false);
        Assert.Equal(ResultCode.Success, await ((ITableManagement)provider).ResetTDCallAsync("A", 2));
        // Once the TD has reset the earlier call, the same item is stored as a new Started call
        // beside the DeletedByTD one, unlike the repeat of an open call, which adds nothing.
        Assert.Equal(CommunicationResult.Acknowledged, writer.HandleEventQueueItem(item, false));
        Assert.Equal([TDCallStatus.DeletedByTD, TDCallStatus.Started], ((IBwsReader)provider).GetTDCallsFromId(0).Select(c => c.Status));
    }

    [Fact]
    public async Task CloudUploadAndHybridPlayMarksAreStoredPerSessionAndSection()
    {
        var path = TestDatabase.CreateFresh();
        var eventGuid = Guid.NewGuid().ToString("N");
        var provider = new EntityFrameworkSqLiteBwsDataProvider(eventGuid, () => false, () => null);
        IBwsWriter writer = provider;
        IBwsReader reader = provider;
        IManageLocalEvents local = provider;
        var second = TestEvent.Session(eventGuid, "S2", "B");
        // The second session's section B is moved to scoring group 2, which has to be set both on
        // the group and on its section.
        second.ScoringGroups[0].ScoringGroupNumber = second.ScoringGroups[0].Sections[0].ScoringGroupNumber = 2;
        Assert.True(writer.CreateEvent([SampleEvent.Session(eventGuid, "S1"), second], path, [], [], [], [], []));
        // The cloud-upload mark is read back through each session's ShowInApp flag in the events
        // overview.
        Dictionary<string, bool> Marks() => reader.GetEventsOverview().ToDictionary(s => s.SessionGuid, s => s.ShowInApp);

        // Both sessions are unmarked first, so the checks start from a known state.
        Assert.True(writer.UnmarkSessionForCloudUpload("S1"));
        Assert.True(writer.UnmarkSessionForCloudUpload("S2"));
        Assert.False(reader.HaveAnySessionsBeenMarkedForCloudUpload());
        Assert.True(writer.MarkSessionForCloudUpload("S2"));
        Assert.Equal(new Dictionary<string, bool> { ["S1"] = false, ["S2"] = true }, Marks());
        Assert.True(reader.HaveAnySessionsBeenMarkedForCloudUpload());
        Assert.True(writer.UnmarkSessionForCloudUpload("S2"));
        // A null session guid marks every session.
        Assert.True(writer.MarkSessionForCloudUpload(null));
        Assert.Equal(new Dictionary<string, bool> { ["S1"] = true, ["S2"] = true }, Marks());

        Dictionary<string, (string, int)> Hybrid() => reader.GetSessionsWithSections().SelectMany(s => s.Sections)
            .ToDictionary(s => s.SectionLetterId, s => (s.OnlineEventGuid, s.OnlineEventRoundDuration));
        // The call returns false because section Z is unknown, yet A is still marked, as the next
        // line shows.
        Assert.False(writer.MarkSectionsForHybridPlay([("E1", "A", 30), ("E2", "Z", 10)]));
        Assert.Equal(("E1", 30), Hybrid()["A"]);
        Assert.True(writer.MarkSectionsForHybridPlay([("E1", "A", 30), ("E2", "B", 20)]));
        Assert.Equal(("E2", 20), Hybrid()["B"]);
        Assert.True(await local.UnregisterLocalSectionForHybridPlay("A"));
        // Unregistering A clears its online event guid to null and its round duration to 0, and
        // leaves B as it was.
        Assert.Equal(new Dictionary<string, (string, int)> { ["A"] = (null, 0), ["B"] = ("E2", 20) }, Hybrid());
        Assert.True(await local.RegisterLocalSectionForHybridPlay("A", "E3", 25));
        Assert.Equal(("E3", 25), Hybrid()["A"]);
        // Unmarking the event clears the hybrid marks of all sections at once.
        Assert.True(writer.UnmarkEventForHybridPlay());
        Assert.All(Hybrid().Values, value => Assert.Equal((null, 0), value));
    }

    [Fact]
    public async Task UnknownSectionLettersAreRefusedByEveryTableCall()
    {
        var (provider, _, _) = TestDatabase.CreateSampleEvent();
        ITableManagement tables = provider;
        // Unknown section letters produce different codes per call: UnknownItemRequested for
        // log-off and TD calls, RC_NotFound for connection modes.
        Assert.Equal(ResultCode.UnknownItemRequested, await tables.LogOffTablesAsync("Z", [1]));
        Assert.Equal(ResultCode.RC_NotFound, await tables.SetQuavovioToOffline("Z", 1));
        Assert.Equal(ResultCode.RC_NotFound, await tables.ResetQuavovioConnectionMode("Z", 1));
        Assert.Equal(ResultCode.UnknownItemRequested, await tables.ResetTDCallAsync("Z", 1));
        Assert.Equal(ResultCode.UnknownItemRequested, await tables.InsertOrUpdateTDCallAsync(new TDCallModel { SectionLetterId = "Z", TableNumberId = 1 }));
        IBwsWriter writer = provider;
        // Queue items for an unknown section fail in two ways: ErrorWhileSaving for a connect and
        // NotAcknowledged for a TD call, and no TD call is stored.
        Assert.Equal(CommunicationResult.ErrorWhileSaving, writer.HandleEventQueueItem(new ConnectEventQueueItem { SectionLetters = "Z", TableNumber = 1 }, false));
        Assert.Equal(CommunicationResult.NotAcknowledged, writer.HandleEventQueueItem(new CallTDEventQueueItem { SectionLetters = "Z", TableNumber = 1 }, false));
        Assert.Empty(((IBwsReader)provider).GetTDCallsFromId(0));
    }

    /// <summary>
    /// Flattens a freshly read full session into its devices, following sessions, sections and
    /// tables.
    /// </summary>
    private static IEnumerable<QuavovioModel> Quavovios(IBwsReader reader, string sessionGuid) =>
        reader.GetFullSession(sessionGuid, false).Sessions.SelectMany(s => s.Sections).SelectMany(s => s.Tables).SelectMany(t => t.Quavovios);
}
