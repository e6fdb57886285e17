// Stands in for outside code: the scoring program's device settings objects (BellaLin.Quavovio.DataConnectorClasses.SharedDTO).
namespace BellaLin.Quavovio.DataConnectorClasses.SharedDTO;

/// <summary>Settings sent for one section.</summary>
public abstract class QuavovioSettingsDTO
{
    public string SectionLetters { get; set; }
}

public class Quavovio2SettingsDTO : QuavovioSettingsDTO
{
    public int AutopoweroffTime { get; set; }
    public bool AutoShutDownBPC { get; set; }
    public bool BM2AutoBoardNumber { get; set; }
    public bool BM2AutoShowScoreRecap { get; set; }
    public bool BM2ConfirmNP { get; set; }
    public bool BM2EnterHandRecord { get; set; }
    public MomentOption BM2EnterHandRecordWhen { get; set; }
    public bool BM2FirstBoardManually { get; set; }
    public bool BM2GameSummary { get; set; }
    public NameSourceOption BM2NameSource { get; set; }
    public bool BM2NextSeatings { get; set; }
    public bool BM2NumberEntryEachRound { get; set; }
    public bool BM2NumberEntryPreloadValues { get; set; }
    public EntryOption BM2PairNumberEntry { get; set; }
    public string BM2PINcode { get; set; }
    public VisibilityOption BM2Ranking { get; set; }
    public bool BM2RecordBidding { get; set; }
    public bool BM2RecordPlay { get; set; }
    public bool BM2RemainingBoards { get; set; }
    public bool BM2ResetFunctionKey { get; set; }
    public VisibilityOption BM2ResultsOverview { get; set; }
    public bool BM2ScoreCorrection { get; set; }
    public bool BM2ScoreRecap { get; set; }
    public bool BM2ShowHands { get; set; }
    public VisibilityOption BM2ShowPlayerNames { get; set; }
    public ScoreKindOption BM2SummaryPoints { get; set; }
    public bool BM2TDCall { get; set; }
    public bool BM2TextBasedNumber { get; set; }
    public bool BM2ValidateLeadCard { get; set; }
    public bool BM2ValidateRecording { get; set; }
    public bool BM2ViewHandRecord { get; set; }
    public bool BoardOrderVerification { get; set; }
    public EntryOption EnterResultsMethod { get; set; }
    public bool GroupSections { get; set; }
    public bool HandRecordValidation { get; set; }
    public bool IntermediateResults { get; set; }
    public bool LeadCard { get; set; }
    public int MaximumResults { get; set; }
    public bool MemberNumbers { get; set; }
    public bool MemberNumbersNoBlankEntry { get; set; }
    public EntryOption NumberValidation { get; set; }
    public bool RepeatResults { get; set; }
    public ScoreKindOption ScorePoints { get; set; }
    public VisibilityOption ShowContract { get; set; }
    public bool ShowOwnResult { get; set; }
    public bool ShowPairNumbers { get; set; }
    public bool ShowPercentage { get; set; }
    public bool ShowResults { get; set; }
    public int VerificationTime { get; set; }
}

public class Quavovio3SettingsDTO : QuavovioSettingsDTO
{
    public byte BM3AudioVolume { get; set; }
    public ToggleOption BM3BoardResultReentry { get; set; }
    public LanguageOption BM3Language { get; set; }
    public EntryOption BM3LeadCardEntry { get; set; }
    public ToggleOption BM3NextSeatings { get; set; }
    public ToggleOption BMViewPercentages { get; set; }
    public string BM3PINcode { get; set; }
    public EntryOption BM3PlayerNumberEntry { get; set; }
    public ToggleOption BM3PlayerNumberEntryDuringPlay { get; set; }
    public ToggleOption BM3StartingPositions { get; set; }
    public VisibilityOption BM3PlayerView { get; set; }
    public VisibilityOption BM3Ranking { get; set; }
    public EntryOption BM3ResultMethod { get; set; }
    public Bm2ScoreRecapOption BM3ScoreRecap { get; set; }
    public byte BM3ScreenBrightness { get; set; }
    public byte BM3ScreenDimMode { get; set; }
    public byte BM3ScreenOffMode { get; set; }
    public byte BM3SleepMode { get; set; }
    public ToggleOption BM3ConfirmNP { get; set; }
    public ToggleOption BM3TDCall { get; set; }
    public VisibilityOption BM3ViewResults { get; set; }
    public ScoreKindOption BM3ScoreColum { get; set; }
    public VisibilityOption BM3ViewHandrecord { get; set; }
    public MomentOption BM3EnterHandrecord { get; set; }
    public ToggleOption BM3PlayerNumberMandatory { get; set; }
    public ToggleOption BM3SessionSummary { get; set; }
}

public enum ToggleOption
{
}

/// <summary>Who gets to see an item.</summary>
public enum VisibilityOption
{
}

/// <summary>Whether an entry is asked for.</summary>
public enum EntryOption
{
}

/// <summary>When a hand record is entered.</summary>
public enum MomentOption
{
}

public enum NameSourceOption
{
}

public enum ScoreKindOption
{
}

public enum LanguageOption
{
}
