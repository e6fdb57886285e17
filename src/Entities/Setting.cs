/*
 * Turns BM2 and BM3 device settings, taken from either a DTO or a settings interface, into flat
 * string key/value rows for storage. A protected dictionary builder for each source flattens the
 * settings under fixed key names, turning booleans through ToInt and enums through an int cast
 * into numeric text. The public Create overloads then wrap each pair, either as one
 * SectionQuavovioSetting per key for a whole section or as one QuavovioSetting per key, table and
 * direction. The interface-based section overloads drop null or empty values; the DTO-based
 * overloads keep every entry. Setting's own constructors and properties carry the section id, key,
 * value and type.
 */
using BM3Infrastructure.Enums;
using BellaLin.Quavovio.DataConnectorClasses.SharedDTO;
using BellaLin.Quavovio3.Infrastructure.Interfaces;
using BellaLin.Framework.Net5.Extensions;

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Entities
{
    /// <summary>
    /// Apart from what EntityBase provides, an instance holds only SectionId, SettingKey,
    /// SettingValue and BmType. The static factories return SectionQuavovioSetting and
    /// QuavovioSetting lists and pass each the same key and value strings the dictionary builders
    /// produce.
    /// </summary>
    public abstract class Setting : EntityBase
    {
        /// <summary>
        /// Every key in the two BM3 maps below starts with this text, while BM2 map keys start with
        /// BM2 or carry no prefix, so among keys built here the prefix alone tells BM3 rows apart.
        /// </summary>
        public const string Bm3Prefix = "BM3";

        /// <summary>
        /// Builds one section-level row per entry of the BM2 DTO map, tagged Quavovio2Table. That
        /// map has 50 keys, so this always returns 50 rows. No entry is skipped, so BM2PINcode is
        /// handed to the constructor as it stands, even when null or empty.
        /// </summary>
        public static List<SectionQuavovioSetting> Create(Quavovio2SettingsDTO settingsDto, int sectionId)
        {
            // Every value is already a string here, because booleans and enums were converted to
            // numeric text when the map was built.
            var settingsDictionary = CreateQuavovio2SettingsDictionary(settingsDto);

            List<SectionQuavovioSetting> sectionSettings = new List<SectionQuavovioSetting>();

            foreach (var kvp in settingsDictionary)
            {
                var setting = new SectionQuavovioSetting(sectionId, kvp.Key, kvp.Value,
                    QuavovioType.Quavovio2Table);
                sectionSettings.Add(setting);
            }
            return sectionSettings;
        }

        /// <summary>
        /// Section-level BM3 records from a DTO, unfiltered like the BM2 DTO overload. All records
        /// carry the same sectionId and the Quavovio3 type.
        /// </summary>
        public static List<SectionQuavovioSetting> Create(Quavovio3SettingsDTO settingsDto, int sectionId)
        {
            // The BM3 DTO map has 26 keys, so this always returns 26 rows.
            var settingsDictionary = CreateQuavovio3SettingsDictionary(settingsDto);

            List<SectionQuavovioSetting> sectionSettings = new List<SectionQuavovioSetting>();

            foreach (var kvp in settingsDictionary)
            {
                var setting = new SectionQuavovioSetting(sectionId, kvp.Key, kvp.Value,
                    QuavovioType.Quavovio3);
                sectionSettings.Add(setting);
            }
            return sectionSettings;
        }

        /// <summary>
        /// Section-level BM2 records from the settings interface, tagged Quavovio2Table like the
        /// DTO path so both sources are stored under the same type.
        /// </summary>
        public static List<SectionQuavovioSetting> Create(IQuavovio2Settings bm2Settings, int sectionId)
        {
            // Same 50 keys as the DTO map, except that ScoreRecapOption is read from the interface
            // rather than derived from the two recap flags.
            var settingsDictionary = CreateQuavovio2SettingsDictionary(bm2Settings);

            List<SectionQuavovioSetting> sectionSettings = new List<SectionQuavovioSetting>();

            // Nullable enums cast to int? become an empty string when null, because
            // Nullable<T>.ToString returns an empty string when it has no value. This filter drops
            // those entries, so a settings object with, for example, only BM2Ranking unset yields
            // 49 rows instead of 50. A null or empty BM2PINcode is dropped the same way.
            foreach (var kvp in settingsDictionary.Where(kvp => !kvp.Value.IsNullOrEmpty()))
            {
                var setting = new SectionQuavovioSetting(sectionId, kvp.Key, kvp.Value,
                    QuavovioType.Quavovio2Table);
                sectionSettings.Add(setting);
            }
            return sectionSettings;
        }

        /// <summary>
        /// Section-level BM3 records from the settings interface, tagged Quavovio3.
        /// </summary>
        public static List<SectionQuavovioSetting> Create(IQuavovio3Settings bm3Settings, int sectionId)
        {
            var settingsDictionary = CreateQuavovio3SettingsDictionary(bm3Settings);

            List<SectionQuavovioSetting> sectionSettings = new List<SectionQuavovioSetting>();

            // With every property set this gives 26 rows; each unset nullable enum, and a null or
            // empty TdPinCode, removes one row.
            foreach (var kvp in settingsDictionary.Where(kvp => !kvp.Value.IsNullOrEmpty()))
            {
                var setting = new SectionQuavovioSetting(sectionId, kvp.Key, kvp.Value,
                    QuavovioType.Quavovio3);
                sectionSettings.Add(setting);
            }
            return sectionSettings;
        }

        /// <summary>
        /// Flattens the BM2 DTO into 49 direct entries plus one derived ScoreRecapOption entry, 50
        /// in all. Boolean flags go through ToInt before ToString. Enums are cast to int, so the
        /// stored text is the numeric value rather than the member name, for example "2" instead of
        /// the name of the third member. The remaining fields use their own ToString.
        /// </summary>
        protected static Dictionary<string, string> CreateQuavovio2SettingsDictionary(Quavovio2SettingsDTO settings)
        {
            // A collection initializer calls Add for each pair, so a repeated key throws
            // ArgumentException when the method runs. Any new key must differ from every other key
            // here, including ScoreRecapOption, which is added below.
            var settingsDictionary = new Dictionary<string, string>
            {
                {"AutopoweroffTime", settings.AutopoweroffTime.ToString()},
                {"AutoShutDownBPC", settings.AutoShutDownBPC.ToInt().ToString()},
                {"BM2AutoBoardNumber", settings.BM2AutoBoardNumber.ToInt().ToString()},
                {"BM2AutoShowScoreRecap", settings.BM2AutoShowScoreRecap.ToInt().ToString()},
                {"BM2ConfirmNP", settings.BM2ConfirmNP.ToInt().ToString()},
                {"BM2EnterHandRecord", settings.BM2EnterHandRecord.ToInt().ToString()},
                {"BM2EnterHandRecordWhen",((int)settings.BM2EnterHandRecordWhen).ToString()},
                {"BM2FirstBoardManually", settings.BM2FirstBoardManually.ToInt().ToString() },
                {"BM2GameSummary", settings.BM2GameSummary.ToInt().ToString() },
                {"BM2NameSource",((int)settings.BM2NameSource).ToString()},
                {"BM2NextSeatings", settings.BM2NextSeatings.ToInt().ToString() },
                {"BM2NumberEntryEachRound", settings.BM2NumberEntryEachRound.ToInt().ToString() },
                {"BM2NumberEntryPreloadValues", settings.BM2NumberEntryPreloadValues.ToInt().ToString()},
                {"BM2PairNumberEntry",((int)settings.BM2PairNumberEntry).ToString()},
                {"BM2PINcode",settings.BM2PINcode},
                {"BM2Ranking",((int)settings.BM2Ranking).ToString()},
                {"BM2RecordBidding", settings.BM2RecordBidding.ToInt().ToString()},
                {"BM2RecordPlay", settings.BM2RecordPlay.ToInt().ToString() },
                {"BM2RemainingBoards", settings.BM2RemainingBoards.ToInt().ToString() },
                {"BM2ResetFunctionKey", settings.BM2ResetFunctionKey.ToInt().ToString() },
                {"BM2ResultsOverview",((int)settings.BM2ResultsOverview).ToString()},
                {"BM2ScoreCorrection", settings.BM2ScoreCorrection.ToInt().ToString() },
                {"BM2ScoreRecap", settings.BM2ScoreRecap.ToInt().ToString() },
                {"BM2ShowHands", settings.BM2ShowHands.ToInt().ToString() },
                {"BM2ShowPlayerNames",((int)settings.BM2ShowPlayerNames).ToString()},
                {"BM2SummaryPoints",((int)settings.BM2SummaryPoints).ToString()},
                {"BM2TDCall", settings.BM2TDCall.ToInt().ToString() },
                {"BM2TextBasedNumber", settings.BM2TextBasedNumber.ToInt().ToString() },
                {"BM2ValidateLeadCard", settings.BM2ValidateLeadCard.ToInt().ToString() },
                {"BM2ValidateRecording", settings.BM2ValidateRecording.ToInt().ToString() },
                {"BM2ViewHandRecord", settings.BM2ViewHandRecord.ToInt().ToString() },
                {"BoardOrderVerification", settings.BoardOrderVerification.ToInt().ToString() },
                {"EnterResultsMethod", ((int)settings.EnterResultsMethod).ToString() },
                {"GroupSections", settings.GroupSections.ToInt().ToString() },
                {"HandRecordValidation", settings.HandRecordValidation.ToInt().ToString() },
                {"IntermediateResults", settings.IntermediateResults.ToInt().ToString() },
                {"LeadCard", settings.LeadCard.ToInt().ToString() },
                {"MaximumResults", settings.MaximumResults.ToString() },
                {"MemberNumbers", settings.MemberNumbers.ToInt().ToString() },
                {"MemberNumbersNoBlankEntry", settings.MemberNumbersNoBlankEntry.ToInt().ToString() },
                {"NumberValidation", ((int)settings.NumberValidation).ToString() },
                {"RepeatResults", settings.RepeatResults.ToInt().ToString() },
                {"ScorePoints", ((int)settings.ScorePoints).ToString() },
                {"ShowContract",((int)settings.ShowContract).ToString()},
                {"ShowOwnResult", settings.ShowOwnResult.ToInt().ToString()},
                {"ShowPairNumbers", settings.ShowPairNumbers.ToInt().ToString() },
                {"ShowPercentage", settings.ShowPercentage.ToInt().ToString() },
                {"ShowResults", settings.ShowResults.ToInt().ToString() },
                {"VerificationTime", settings.VerificationTime.ToString() }
            };
            // Quavovio2SettingsDTO has no single recap option, so it is derived from two
            // booleans: BM2ScoreRecap false gives Off whatever the auto flag says; ScoreRecap true
            // with BM2AutoShowScoreRecap true gives Auto; ScoreRecap true with auto false gives
            // OnTdCommand.
            var scoreRecapOption = settings.BM2ScoreRecap is false ? Bm2ScoreRecapOption.Off : (settings.BM2AutoShowScoreRecap is true ? Bm2ScoreRecapOption.Auto : Bm2ScoreRecapOption.OnTdCommand);
            // This entry is added after the initializer because its value needs the expression
            // above. Add throws if the key already exists, so this line works only while the
            // initializer leaves ScoreRecapOption out.
            settingsDictionary.Add("ScoreRecapOption", ((int)scoreRecapOption).ToString());
            return settingsDictionary;
        }
        /// <summary>
        /// Interface counterpart of the BM2 map, with the same 50 keys. Enum properties are cast to
        /// int? rather than int, so a null enum becomes an empty string instead of throwing.
        /// ScoreRecapOption comes straight from the interface, so the Off/Auto/OnTdCommand rule
        /// used for the DTO is not applied here. It is stored independently of BM2ScoreRecap and
        /// BM2AutoShowScoreRecap.
        /// </summary>
        protected static Dictionary<string, string> CreateQuavovio2SettingsDictionary(IQuavovio2Settings settings) =>
            new()
            {
                { "AutopoweroffTime", settings.AutopoweroffTime.ToString() },
                { "AutoShutDownBPC",  settings.AutoShutDownBPC.ToInt().ToString() },
                 { "BM2AutoBoardNumber", settings.BM2AutoBoardNumber.ToInt().ToString() },
                { "BM2AutoShowScoreRecap" ,settings.BM2AutoShowScoreRecap.ToInt().ToString()},
                { "BM2ConfirmNP" ,settings.BM2ConfirmNP.ToInt().ToString()},
                { "BM2EnterHandRecord",settings.BM2EnterHandRecord.ToInt().ToString() },
                { "BM2EnterHandRecordWhen",((int?)settings.BM2EnterHandRecordWhen).ToString()},
                { "BM2FirstBoardManually",settings.BM2FirstBoardManually.ToInt().ToString() },
                { "BM2GameSummary" ,settings.BM2GameSummary.ToInt().ToString()},
                { "BM2NameSource",((int?)settings.BM2NameSource).ToString() },
                { "BM2NextSeatings" ,settings.BM2NextSeatings.ToInt().ToString()},
                { "BM2NumberEntryEachRound" ,settings.BM2NumberEntryEachRound.ToInt().ToString()},
                { "BM2NumberEntryPreloadValues" ,settings.BM2NumberEntryPreloadValues.ToInt().ToString()},
                { "BM2PairNumberEntry" ,((int?)settings.BM2PairNumberEntry).ToString()},
                { "BM2PINcode" ,settings.BM2PINcode},
                { "BM2Ranking" ,((int?)settings.BM2Ranking).ToString()},
                { "BM2RecordBidding",settings.BM2RecordBidding.ToInt().ToString() },
                { "BM2RecordPlay",settings.BM2RecordPlay.ToInt().ToString() },
                { "BM2RemainingBoards",settings.BM2RemainingBoards.ToInt().ToString() },
                { "BM2ResetFunctionKey",settings.BM2ResetFunctionKey.ToInt().ToString() },
                { "BM2ResultsOverview" ,((int?)settings.BM2ResultsOverview).ToString()},
                {"BM2ScoreCorrection"  ,settings.BM2ScoreCorrection.ToInt().ToString()},
                {"BM2ScoreRecap" ,settings.BM2ScoreRecap.ToInt().ToString()},
                {"BM2ShowHands" ,settings.BM2ShowHands.ToInt().ToString()},
                {"BM2ShowPlayerNames" ,((int?)settings.BM2ShowPlayerNames).ToString()},
                {"BM2SummaryPoints" ,((int?)settings.BM2SummaryPoints).ToString()},
                {"BM2TDCall" ,settings.BM2TDCall .ToInt().ToString()},
                {"BM2TextBasedNumber",settings.BM2TextBasedNumber.ToInt().ToString() },
                {"BM2ValidateLeadCard" ,settings.BM2ValidateLeadCard.ToInt().ToString()},
                {"BM2ValidateRecording" ,settings.BM2ValidateRecording.ToInt().ToString()},
                {"BM2ViewHandRecord" ,settings.BM2ViewHandRecord.ToInt().ToString()},
                {"BoardOrderVerification" ,settings.BoardOrderVerification.ToInt().ToString()},
                {"EnterResultsMethod" ,((int?)settings.EnterResultsMethod).ToString()},
                {"GroupSections" ,settings.GroupSections.ToInt().ToString()},
                {"HandRecordValidation",settings.HandRecordValidation.ToInt().ToString()},
                {"IntermediateResults" ,settings.IntermediateResults.ToInt().ToString()},
                {"LeadCard" ,settings.LeadCard.ToInt().ToString()},
                { "MaximumResults" ,settings.MaximumResults.ToString()},
                {"MemberNumbers" ,settings.MemberNumbers.ToInt().ToString()},
                { "MemberNumbersNoBlankEntry" ,settings.MemberNumbersNoBlankEntry.ToInt().ToString()},
                { "NumberValidation",((int?)settings.NumberValidation).ToString() },
                {"RepeatResults" ,settings.RepeatResults.ToInt().ToString()},
                {"ScorePoints" ,((int?)settings.ScorePoints).ToString()},
                {"ScoreRecapOption" ,((int?)settings.ScoreRecapOption).ToString()},
                {"ShowContract" ,((int?)settings.ShowContract).ToString()},
                {"ShowOwnResult" ,settings.ShowOwnResult .ToInt().ToString()},
                {"ShowPairNumbers" ,settings.ShowPairNumbers.ToInt().ToString()},
                { "ShowPercentage" ,settings.ShowPercentage.ToInt().ToString()},
                {"ShowResults" ,settings.ShowResults.ToInt().ToString()},
                {"VerificationTime" ,settings.VerificationTime.ToString()}
            };
        /// <summary>
        /// Flattens the BM3 DTO into 26 entries whose keys differ from several property names. For
        /// example, BM3BoardResultReentry is stored as BM3ResultReentry, BM3ScreenDimMode as
        /// BM3DimMode and BM3PINcode as BM3TdPinCode. Only the key string is stored, so renaming a
        /// property leaves stored rows unchanged. Changing a key string must be matched in the
        /// interface overload so that both sources keep writing the same keys.
        /// </summary>
        protected static Dictionary<string, string> CreateQuavovio3SettingsDictionary(Quavovio3SettingsDTO settingsDto) =>
            new()
            {
                {"BM3AudioVolume", settingsDto.BM3AudioVolume.ToString()},
                { "BM3ResultReentry",((int)settingsDto.BM3BoardResultReentry).ToString()},
                { "BM3Language", ((int)settingsDto.BM3Language).ToString()},
                { "BM3LeadcardEntry",((int)settingsDto.BM3LeadCardEntry).ToString()},
                { "BM3NextRoundSeating",((int)settingsDto.BM3NextSeatings) .ToString()},
                { "BM3ViewPercentages",((int)settingsDto.BMViewPercentages) .ToString()},
                { "BM3TdPinCode",settingsDto.BM3PINcode},
                {"BM3PlayerRegistration",((int)settingsDto.BM3PlayerNumberEntry).ToString()},
                {"BM3PlayerRegistrationDuringPlay",((int)settingsDto.BM3PlayerNumberEntryDuringPlay).ToString()},
                {"BM3StartingPositions",((int)settingsDto.BM3StartingPositions).ToString()},
                { "BM3PlayerView",((int)settingsDto.BM3PlayerView).ToString()},
                {"BM3RankingDisplay",((int)settingsDto.BM3Ranking).ToString()},
                { "BM3ResultMethod",((int)settingsDto.BM3ResultMethod).ToString()},
                { "BM3ScoreRecap",((int)settingsDto.BM3ScoreRecap).ToString()},
                { "BM3ScreenBrightness", settingsDto.BM3ScreenBrightness.ToString()},
                { "BM3DimMode", settingsDto.BM3ScreenDimMode.ToString()},
                { "BM3ScreenOffMode", settingsDto.BM3ScreenOffMode .ToString()},
                { "BM3SleepMode", settingsDto.BM3SleepMode.ToString()},
                { "BM3ConfirmNP",((int)settingsDto.BM3ConfirmNP).ToString()},
                { "BM3TdCall",((int)settingsDto.BM3TDCall) .ToString()},
                { "BM3ViewResults",((int)settingsDto.BM3ViewResults) .ToString()},
                { "BM3ScoreColumn",((int)settingsDto.BM3ScoreColum). ToString()},
                { "BM3ViewHandrecord",((int)settingsDto.BM3ViewHandrecord) .ToString()},
                { "BM3EnterHandrecord",((int)settingsDto.BM3EnterHandrecord) .ToString()},
                { "BM3PlayerRegistrationMandatory",((int)settingsDto.BM3PlayerNumberMandatory) .ToString()},
                { "BM3SessionSummary",((int)settingsDto.BM3SessionSummary) .ToString()}
            };
        /// <summary>
        /// Interface version of the BM3 map, producing the same key set as the DTO overload.
        /// Nullable enums cast to int? become an empty string when null, and such entries are
        /// filtered out by Create(IQuavovio3Settings, int).
        /// </summary>
        protected static Dictionary<string, string> CreateQuavovio3SettingsDictionary(IQuavovio3Settings settings) =>
            new()
            {
                { "BM3AudioVolume", settings.AudioVolume.ToString()},
                { "BM3ResultReentry",((int?)settings.ResultReentry).ToString()},
                { "BM3Language",((int?)settings.Language).ToString()},
                { "BM3LeadcardEntry",((int?)settings.LeadcardEntry).ToString()},
                { "BM3NextRoundSeating",((int?)settings.NextRoundSeating).ToString()},
                { "BM3ViewPercentages",((int?)settings.ViewPercentages).ToString()},
                { "BM3TdPinCode", settings.TdPinCode},
                {"BM3PlayerRegistration",((int?)settings.PlayerRegistration).ToString()},
                {"BM3PlayerRegistrationDuringPlay",((int?)settings.PlayerRegistrationDuringPlay).ToString()},
                {"BM3StartingPositions",((int?)settings.StartingPositions).ToString()},
                { "BM3PlayerView",((int?)settings.PlayerView).ToString()},
                {"BM3RankingDisplay",((int?)settings.RankingDisplay).ToString()},
                { "BM3ResultMethod",((int?)settings.ResultMethod).ToString()},
                { "BM3ScoreRecap",((int?)settings.ScoreRecap).ToString()},
                { "BM3ScreenBrightness", settings.ScreenBrightness.ToString()},
                { "BM3DimMode", settings.DimMode.ToString()},
                { "BM3ScreenOffMode", settings.ScreenOffMode.ToString()},
                { "BM3SleepMode", settings.SleepMode.ToString()},
                { "BM3ConfirmNP",((int?)settings.ConfirmNP).ToString()},
                { "BM3TdCall",((int?)settings.TdCall).ToString()},
                { "BM3ViewResults",((int?)settings.ViewResults).ToString()},
                { "BM3ScoreColumn",((int?)settings.ScoreColumn) .ToString()},
                { "BM3ViewHandrecord",((int?)settings.ViewHandrecord).ToString()},
                { "BM3EnterHandrecord",((int?)settings.EnterHandrecord) .ToString()},
                { "BM3PlayerRegistrationMandatory",((int?)settings.PlayerRegistrationMandatory).ToString()},
                { "BM3SessionSummary",((int?)settings.SessionSummary).ToString()},
            };
        /// <summary>
        /// Builds per-table rows tagged Quavovio2Table with no filtering: one row for every key,
        /// table and direction. With 50 keys, tables 1 to 3 and two directions, the list holds 50 ×
        /// 3 × 2 = 300 rows, ordered by key first, then table, then direction.
        /// </summary>
        public static List<QuavovioSetting> Create(Quavovio2SettingsDTO settingsDto, int sectionId,
            IEnumerable<int> tableNumbers, IEnumerable<B3I_Direction> directions)
        {
            // An empty direction sequence falls back to Receive alone, so 50 keys over 3 tables
            // give 150 rows instead of none. Calling Any() requires directions to be non-null. An
            // empty tableNumbers has no fallback and produces an empty list.
            if(!directions.Any()) directions = new[] { B3I_Direction.Receive} ;
            List<QuavovioSetting> settings = new List<QuavovioSetting>();
            // The dictionary is built once. tableNumbers is enumerated again for every key, and
            // directions for every table, so a deferred query passed in is evaluated that many
            // times.
            foreach (KeyValuePair<string, string> keyValuePair in CreateQuavovio2SettingsDictionary(settingsDto))
            {
                foreach (int tableNumber in tableNumbers)
                {
                    foreach (B3I_Direction direction in directions)
                    {
                        QuavovioSetting setting = new QuavovioSetting(sectionId, tableNumber, direction,
                            QuavovioType.Quavovio2Table,
                            keyValuePair.Key, keyValuePair.Value);
                        settings.Add(setting);
                    }
                }
            }
            
            return settings;
        }
        /// <summary>
        /// BM3 counterpart of the per-table Create; the record count is keys × tables × directions,
        /// with Quavovio3 as the type on every record.
        /// </summary>
        public static List<QuavovioSetting> Create(Quavovio3SettingsDTO settingsDto, int sectionId, 
            IEnumerable<int> tableNumbers, IEnumerable<B3I_Direction> directions)
        {
            // Same Receive fallback as the BM2 overload: 26 keys, 4 tables and no directions give
            // 26 × 4 × 1 = 104 rows, and an empty tableNumbers again gives none.
            if(!directions.Any()) directions = new[] {B3I_Direction.Receive};
            List<QuavovioSetting> settings = new List<QuavovioSetting>();
            // Unlike the section-level interface overloads, no entry is filtered here, so a null
            // BM3PINcode is passed to every table and direction row as it stands.
            foreach (KeyValuePair<string, string> keyValuePair in 
                     CreateQuavovio3SettingsDictionary(settingsDto))
            {
                foreach (int tableNumber in tableNumbers)
                {
                    foreach (B3I_Direction direction in directions)
                    {
                        QuavovioSetting setting = new QuavovioSetting(sectionId, tableNumber, direction,
                            QuavovioType.Quavovio3,
                            keyValuePair.Key, keyValuePair.Value);
                        settings.Add(setting);
                    }
                }
            }

            return settings;
        }
        /// <summary>
        /// Key and value start as empty strings rather than null, so an entity created this way has
        /// non-null text until a caller assigns otherwise.
        /// </summary>
        public Setting() { SettingKey = ""; SettingValue = ""; }
        /// <summary>
        /// Chains to the parameterless constructor, then replaces its empty strings with key and
        /// value even when these are null. BmType is None unless a type is passed.
        /// </summary>
        public Setting(int sectionId, string key, string value, QuavovioType quavovioType = QuavovioType.None): this()
        {
            SectionId = sectionId;
            SettingKey = key;
            SettingValue = value;
            BmType = quavovioType;
        }
        public int SectionId { get; set; }
        public string SettingKey { get; set; }
        /// <summary>
        /// Always text: booleans and enums arrive as numeric strings from the builders above, and
        /// null enums from the interface builders as empty strings, so readers must parse the value
        /// back.
        /// </summary>
        public string SettingValue { get; set; }
        /// <summary>
        /// The factories above pass Quavovio2Table for BM2 maps and Quavovio3 for BM3 maps; None
        /// appears only when a caller relies on the constructor default.
        /// </summary>
        public QuavovioType BmType { get; set; }
    }
}
