// Stands in for outside code: the host's data provider interfaces (BellaLin.Quavovio3.Infrastructure.Interfaces).
using BellaLin.Bridge.Net5.Domain;
using BellaLin.Quavovio.DataConnectorClasses.SharedDTO;
using BellaLin.Quavovio3.Infrastructure.Models;
using BellaLin.Quavovio3.Infrastructure.Models.EventQueue;
using BM3Infrastructure.Enums;

namespace BellaLin.Quavovio3.Infrastructure.Interfaces;

/// <summary>Reads the event database.</summary>
public interface IBwsReader
{
    bool AutoShutDownBPC();
    bool HaveAnySessionsBeenMarkedForCloudUpload();
    List<BridgeTableModel> GetAllTables(string sectionLetters);
    List<TwinnedBoardResult> GetBoardResults(string sessionGuid, bool includeComparableResults);
    List<TwinnedBoardResult> GetBoardResults(int scoringGroupNumber, bool includeComparableResults, IEnumerable<int> boardNumbers);
    List<TwinnedBoardResult> GetBoardResults(string sectionLetters, bool includeComparableResults, IEnumerable<int> boardNumbers);
    Dictionary<string, Dictionary<string, string>> GetQuavovio2SettingsDictionary(IEnumerable<string> sectionLettersIds);
    Dictionary<string, Dictionary<string, string>> GetQuavovio3SettingsDictionary(IEnumerable<string> sectionLettersIds);
    string GetSessionGuid(string sectionLetters);
    List<string> GetSessionGuids();
    List<SessionModel> GetEventsOverview();
    List<SessionModel> GetSessionsWithSections();
    ModelBasedEventData GetFullSession(string sessionGuid, bool includeResults);
    ModelBasedEventData GetFullSessions(bool includeResults, IEnumerable<string> sectionFilter);
    List<HandRecordModel> GetHandEvaluations(string sectionLetters, IEnumerable<int> boardNumbers);
    List<HandRecordModel> GetHandrecords(string sectionLetters, IEnumerable<int> boardNumbers, bool includeHandEvaluations);
    List<HandRecordModel> GetHandrecordsForSection(string sectionLetters, bool includeHandEvaluations, bool updatedOnly);
    List<BridgeTableModel> GetHandrecordUpdateRequests();
    int GetHightestTop(string sectionLetters);
    int GetHightestTop(int scoringGroupNumber);
    RoundModel GetMovementForRound(string sectionLetters, int tableNumber, int roundNumber);
    ParticipantListModel GetPairsWithPlayers();
    PlayerListModel GetPlayersByNumbers(IEnumerable<string> playerNumbers);
    Dictionary<string, Dictionary<(int playerNumber, B3I_Direction direction), PlayerModel>> GetPlayersPerSection(string sessionGuid);
    List<RoundModel> GetSeatingsForTable(string sectionLetters, int tableNumber, int? startingWithRound, bool useCache);
    (int, B3I_ScoringSide) GetPairForPlayer(string sectionLetters, string playerNumber);
    List<ParticipationModel> GetFirstParticipations();
    ParticipationModel GetFirstParticipationForPlayer(string playerNumber, string sectionLetters);
    List<ParticipationModel> GetParticipationsForRound(string sectionLetters, int tableNumber, int roundNumber);
    SectionModelMapping GetSectionMapping(bool includeCombiSections = true, bool useCache = true);
    (int, B3I_ScoringSide) GetTableForPair(string sectionLetters, int roundNumber, int northSouthPairNumber, B3I_ScoringSide scoringSide);
    List<(string, int, int, B3I_ScoringSide)> GetTablesForPair(string sectionLetters, (int, B3I_ScoringSide) pair);
    List<ParticipationModel> GetParticipationsForSection(string sectionLetters, int startingFromRound, bool clearUpdateFlags);
    List<TwinnedBoardResult> GetUpdatedBoardResults(bool includeComparableResults);
    (List<PlayerModel>, List<ParticipationModel>) GetUpdatedPlayers();
    List<BridgeTableModel> GetUpdatedTables();
    WinnersType GetWinnersForSection(string sectionLetters);
    void InitializeDatabase(string fullDbPath, bool force);
    bool IsCloseRequested();
    List<TDCallModel> GetTDCallsFromId(int fromId);
    IReadOnlySet<string> GetSectionLettersWithExplicitParticipations();
}

/// <summary>Writes the event database.</summary>
public interface IBwsWriter
{
    CommunicationResult HandleEventQueueItem(EventQueueItem item, bool signalUpdate);
    void InitializeDatabase(string fullDbPath, bool force);
    bool MarkSessionForCloudUpload(string sessionGuid);
    bool MarkSectionsForHybridPlay(IEnumerable<(string eventGuid, string letter, int roundDuration)> registrations);
    Task<List<TwinnedBoardResult>> ResetProcessedBoardsAsync(string sectionLetters, IEnumerable<int> tableNumbers);
    CommunicationResult ResetBoardResultUpdateRequests();
    CommunicationResult ResetHandrecordRequest(string sectionLetters, int? tableNumber);
    void ResetPlayerDomainUpdateRequests(List<PlayerModel> players);
    CommunicationResult ResetUpdateRequests(IEnumerable<UpdateRequest> updateRequests, string sectionLetters, int? tableNumber);
    bool UnmarkSessionForCloudUpload(string sessionGuid);
    bool UnmarkEventForHybridPlay();
    (bool Succeeded, bool IsChanged) SetKeepQuavoviosAlive(string sectionLetters, bool keepQuavoviosAlive);
    bool UpdateMovement(SectionUpdateDTO updatedSectionDto, SectionDTO newMovementDto);
    bool UpdateScoringGroup(string sectionLetters, int scoringGroupId, ScoringTypes scoringType);
    bool UpdateScoringGroup(SectionUpdateDTO sectionUpdateDTO);
    SaveRecordsResult UpdateSuspiciousContracts(IEnumerable<BoardResultModel> boardResultModels);
    SaveRecordsResult AddOrUpdateQuavovio2Settings(IEnumerable<Quavovio2SettingsDTO> bm2Settings);
    SaveRecordsResult AddOrUpdateQuavovio3Settings(IEnumerable<Quavovio3SettingsDTO> bm3Settings);
    SaveRecordsResult AddOrUpdateHandrecords(IEnumerable<string> forSections, IEnumerable<BridgeHandrecord> bridgeHandRecords, B3I_Source source);
    SaveRecordsResult AddOrUpdateParticipations(IEnumerable<ParticipationModel> participationModels);
    SaveRecordsResult AddOrUpdatePlayerData(IEnumerable<PlayerModel> playerData, B3I_Source source);
    void ClearCloseRequest();
    bool CreateEvent(IEnumerable<SessionDTO> sessionGraphs, string dbFullPath, IEnumerable<PlayerDataDTO> playerDataDtos, IEnumerable<ParticipationDTO> participationDtos, IEnumerable<HandrecordDTO> handrecordDtos, IEnumerable<Quavovio2SettingsDTO> quavovio2Settings, IEnumerable<Quavovio3SettingsDTO> quavovio3Settings);
    bool AddSession(AddSessionDTO addSessionDto);
    PlayerModel CopyExternalPlayer(int playerId);
    List<PlayerModel> CopyExternalPlayers();
    void DeleteHandrecords();
    CommunicationResult DeleteRoundData(string sectionLetters, int? tableNumber, int? startingFromRound, bool deleteSubsequentRounds);
    bool DeleteOrphanedScoringGroup(int scoringGroupId);
    CommunicationResult DeleteSection(string sectionLetters);
    CommunicationResult DeleteTables(string sectionLetters, IEnumerable<int> tableNumbers);
    PlayerWriteResult HandlePlayerEventQueueItem(SetPlayerNumberEventQueueItem item);
    PlayerWriteResult HandlePlayerEventQueueItem(SetPlayerDataEventQueueItem item);
    PlayerWriteResult RemovePlayerFromSeat(SetPlayerNumberEventQueueItem item);
    List<(SetPlayerDataEventQueueItem item, PlayerWriteResult result)> HandlePlayerEventQueueItems(IReadOnlyList<SetPlayerDataEventQueueItem> items);
}

/// <summary>Manages the tables and their devices.</summary>
public interface ITableManagement
{
    Task<ResultCode> LogOffTablesAsync(string sectionLetters, IEnumerable<int> tableNumbers);
    Task<ResultCode> ResetQuavovioConnectionMode(string sectionLetters, int tableNumber);
    Task<ResultCode> ResetQuavoviosAsync(string section, IEnumerable<int> tableNumbers);
    Task<ResultCode> ResetSettingsOnQuavoviosAsync(string section, IEnumerable<int> tableNumbers);
    Task<ResultCode> ResetTDCallAsync(string sectionLetters, int tableNumber);
    Task<ResultCode> InsertOrUpdateTDCallAsync(TDCallModel call);
    Task<ResultCode> SetQuavovioToOffline(string sectionLetters, int tableNumber);
    Task<ResultCode> DeleteTablesAsync(string sectionLetters, IEnumerable<int> tableNumbers);
}

/// <summary>Links local sections to online events.</summary>
public interface IManageLocalEvents
{
    Task<bool> RegisterLocalSectionForHybridPlay(string sectionLetter, string onlineEventGuid, int roundDuration);
    Task<bool> UnregisterLocalSectionForHybridPlay(string sectionLetters);
}

/// <summary>Removes whole events.</summary>
public interface IEventManagement
{
    Task<bool> DeleteEvent(string eventGuid, string fullPath);
}

/// <summary>Section-level settings of the table terminals; a null value means "not set".</summary>
public interface IQuavovio2Settings
{
    int? AutopoweroffTime { get; }
    bool? AutoShutDownBPC { get; }
    bool? BM2AutoBoardNumber { get; }
    bool? BM2AutoShowScoreRecap { get; }
    bool? BM2ConfirmNP { get; }
    bool? BM2EnterHandRecord { get; }
    MomentOption? BM2EnterHandRecordWhen { get; }
    bool? BM2FirstBoardManually { get; }
    bool? BM2GameSummary { get; }
    NameSourceOption? BM2NameSource { get; }
    bool? BM2NextSeatings { get; }
    bool? BM2NumberEntryEachRound { get; }
    bool? BM2NumberEntryPreloadValues { get; }
    EntryOption? BM2PairNumberEntry { get; }
    string BM2PINcode { get; }
    VisibilityOption? BM2Ranking { get; }
    bool? BM2RecordBidding { get; }
    bool? BM2RecordPlay { get; }
    bool? BM2RemainingBoards { get; }
    bool? BM2ResetFunctionKey { get; }
    VisibilityOption? BM2ResultsOverview { get; }
    bool? BM2ScoreCorrection { get; }
    bool? BM2ScoreRecap { get; }
    bool? BM2ShowHands { get; }
    VisibilityOption? BM2ShowPlayerNames { get; }
    ScoreKindOption? BM2SummaryPoints { get; }
    bool? BM2TDCall { get; }
    bool? BM2TextBasedNumber { get; }
    bool? BM2ValidateLeadCard { get; }
    bool? BM2ValidateRecording { get; }
    bool? BM2ViewHandRecord { get; }
    bool? BoardOrderVerification { get; }
    EntryOption? EnterResultsMethod { get; }
    bool? GroupSections { get; }
    bool? HandRecordValidation { get; }
    bool? IntermediateResults { get; }
    bool? LeadCard { get; }
    int? MaximumResults { get; }
    bool? MemberNumbers { get; }
    bool? MemberNumbersNoBlankEntry { get; }
    EntryOption? NumberValidation { get; }
    bool? RepeatResults { get; }
    ScoreKindOption? ScorePoints { get; }
    Bm2ScoreRecapOption? ScoreRecapOption { get; }
    VisibilityOption? ShowContract { get; }
    bool? ShowOwnResult { get; }
    bool? ShowPairNumbers { get; }
    bool? ShowPercentage { get; }
    bool? ShowResults { get; }
    int? VerificationTime { get; }
}

/// <summary>Section-level settings of the hand-held terminals; a null value means "not set".</summary>
public interface IQuavovio3Settings
{
    byte? AudioVolume { get; }
    ToggleOption? ConfirmNP { get; }
    byte? DimMode { get; }
    MomentOption? EnterHandrecord { get; }
    LanguageOption? Language { get; }
    EntryOption? LeadcardEntry { get; }
    ToggleOption? NextRoundSeating { get; }
    EntryOption? PlayerRegistration { get; }
    ToggleOption? PlayerRegistrationDuringPlay { get; }
    ToggleOption? PlayerRegistrationMandatory { get; }
    VisibilityOption? PlayerView { get; }
    VisibilityOption? RankingDisplay { get; }
    EntryOption? ResultMethod { get; }
    ToggleOption? ResultReentry { get; }
    ScoreKindOption? ScoreColumn { get; }
    Bm2ScoreRecapOption? ScoreRecap { get; }
    byte? ScreenBrightness { get; }
    byte? ScreenOffMode { get; }
    ToggleOption? SessionSummary { get; }
    byte? SleepMode { get; }
    ToggleOption? StartingPositions { get; }
    ToggleOption? TdCall { get; }
    string TdPinCode { get; }
    VisibilityOption? ViewHandrecord { get; }
    ToggleOption? ViewPercentages { get; }
    VisibilityOption? ViewResults { get; }
}

/// <summary>Kinds of update a table can be asked for.</summary>
public enum UpdateRequest
{
    All = 0,
    Default = 1,
    SectionCombinations = 2,
    FmUpdateWinmats = 3,
    TsUpdateWinmats = 4,
    NoUpdateProcessWinMatsResults = 5,
}
