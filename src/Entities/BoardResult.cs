using System;
using BM3Infrastructure.Enums;
using BellaLin.Quavovio.DataConnectorClasses.SharedDTO;
using BellaLin.Quavovio3.Infrastructure.Models;

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Entities
{
    /// <summary>
    /// One scored result of a board for one scoring side. Two-sided play gives two rows, one for NS
    /// and one for EW.
    /// </summary>
    public class BoardResult : EntityBase
    {
        #region Constructors

        /// <summary>
        /// Stored in Completed: 1 when the result is complete, 0 when it is not.
        /// </summary>
        public const int IsCompleted = 1;
        public const int Incomplete = 0;
        /// <summary>
        /// An NS or EW direction in the DTO takes precedence over the scoringSide parameter. Source
        /// is always set to Mates. The chained constructor sets ScoringSide before the body runs,
        /// and the level mapping below reads it.
        /// </summary>
        public BoardResult(ResultDTO resultDTO, int sectionId, B3I_ScoringSide scoringSide = B3I_ScoringSide.Unknown) : this(
                sectionId,
                resultDTO.TableNumber,
                resultDTO.RoundNumber,
                resultDTO.BoardNumber,
                resultDTO.ScoringDirection == (int)B3I_ScoringSide.EW ? B3I_ScoringSide.EW :
                resultDTO.ScoringDirection == (int)B3I_ScoringSide.NS ? B3I_ScoringSide.NS :
                scoringSide, B3I_Source.Mates)
        {
            // resultDTO.ScoringDirection  is based upon FM.Direction where Unknown can occur only in two-sided
            //    which does require a value for the parameter scoringSide
            if (resultDTO.ScoringDirection == (int)B3I_ScoringSide.TwoSided && scoringSide == B3I_ScoringSide.Unknown)
            {
                // A two-sided DTO with no explicit side would leave ScoringSide at Unknown, and
                // PairPlayer would then fall back to the EW pair.
                throw new ArgumentOutOfRangeException(
                    $"The {nameof(scoringSide)} parameter must have a value when the {nameof(resultDTO)} is two sided.");
            }
            #region contractlevel

            // Levels 1 to 7 are cast directly. Zero and the negative codes down to -10 map to
            // special levels, and several of them depend on the scoring side. For example, -2
            // gives MinusPoints for NS and NSBoardWindowEW for EW. Any other value, such as 8 or
            // -11, throws.
            Level = resultDTO.Level switch
            {
                < 1 or > 7 => resultDTO.Level switch
                {
                    0 => B3I_ContractLevel.ResultNone,
                    -10 => B3I_ContractLevel.Directional,
                    -1 => B3I_ContractLevel.MinusPoints,
                    -2 => ScoringSide == B3I_ScoringSide.NS
                        ? B3I_ContractLevel.MinusPoints
                        : B3I_ContractLevel.NSBoardWindowEW,
                    -3 => ScoringSide == B3I_ScoringSide.NS
                        ? B3I_ContractLevel.MinusPoints
                        : B3I_ContractLevel.EWBoardWindowEW,
                    -4 => ScoringSide == B3I_ScoringSide.NS
                        ? B3I_ContractLevel.NSBoardWindowEW
                        : B3I_ContractLevel.MinusPoints,
                    -5 => B3I_ContractLevel.NSBoardWindowEW,
                    -6 => ScoringSide == B3I_ScoringSide.NS
                        ? B3I_ContractLevel.NSBoardWindowEW
                        : B3I_ContractLevel.EWBoardWindowEW,
                    -7 => ScoringSide == B3I_ScoringSide.NS
                        ? B3I_ContractLevel.EWBoardWindowEW
                        : B3I_ContractLevel.MinusPoints,
                    -8 => ScoringSide == B3I_ScoringSide.NS
                        ? B3I_ContractLevel.EWBoardWindowEW
                        : B3I_ContractLevel.NSBoardWindowEW,
                    -9 => B3I_ContractLevel.EWBoardWindowEW,
                    _ => throw new ArgumentOutOfRangeException(
                        $"ResultDto.Level ({resultDTO.Level} is out of range.)")
                },
                _ => (B3I_ContractLevel)resultDTO.Level
            };
            #endregion

            Denomination = (B3I_Denomination)resultDTO.Denomination;
            Stake = (B3I_Stake)resultDTO.Stake;
            TotalTricks = resultDTO.TotalTricks;
            LeadCardCard = (B3I_CardRank)resultDTO.LeadCardRank;
            LeadCardSuit = (B3I_Suit)resultDTO.LeadCardSuit;
            // Every side other than NS, Unknown included, takes the EW pair.
            PairPlayer = ScoringSide == B3I_ScoringSide.NS ? resultDTO.PairNorthSouth : resultDTO.PairEastWest;
            DeclarerDirection = (B3I_Direction)resultDTO.DeclarerDirection;
            PairSwitch = resultDTO.IsSwitched();
        }

        /// <summary>
        /// Both dates are built from TickId taken as DateTime ticks. This replaces the current time
        /// that the base constructor set.
        /// </summary>
        public BoardResult(BoardResultModel inputBoardResultModel, int sectionId) : this()
        {
            SectionId = sectionId;
            TableNumber = inputBoardResultModel.TableNumberId;
            BoardNumber = inputBoardResultModel.BoardId;
            RoundNumber = inputBoardResultModel.RoundId;
            ScoringSide = inputBoardResultModel.ScoringSide;
            PairPlayer = inputBoardResultModel.PairPlayer;
            PairSwitch = inputBoardResultModel.PairSwitch;
            DeclarerDirection = inputBoardResultModel.DeclarerDirection;
            Denomination = inputBoardResultModel.Denomination;
            Level = inputBoardResultModel.Level;
            Stake = inputBoardResultModel.Stake;
            TotalTricks = inputBoardResultModel.Tricks;
            ScoringSide = inputBoardResultModel.ScoringSide;
            LeadCardSuit = inputBoardResultModel.LeadCardSuit;
            LeadCardCard = inputBoardResultModel.LeadCardRank;
            SuspicionLevel = inputBoardResultModel.SuspicionLevel;
            Completed = inputBoardResultModel.Complete;
            // The cast to Model picks the IsDeleted member declared on Model.
            IsDeleted = ((Model)inputBoardResultModel).IsDeleted;
            CreateDate = new DateTime(inputBoardResultModel.TickId);
            ModifyDate = new DateTime(inputBoardResultModel.TickId);
        }
        #endregion
        /// <summary>
        /// ScorePoints, Completed and SuspicionLevel keep their defaults.
        /// </summary>
        public BoardResult(int sectionId, int tableNumber, int roundNumber, int boardNumber, B3I_ScoringSide scoringSide,
            B3I_Source source) : this()
        {
            SectionId = sectionId;
            TableNumber = tableNumber;
            RoundNumber = roundNumber;
            BoardNumber = boardNumber;
            ScoringSide = scoringSide;
            Source = source;
        }
        public BoardResult()
        {

        }

        /// <summary>
        /// SectionId.
        /// </summary>
        public int SectionId { get; set; }

        /// <summary>
        /// The playing table in the round.
        /// </summary>
        public int TableNumber { get; set; }

        /// <summary>
        /// The playing round of the result.
        /// </summary>
        public int RoundNumber { get; set; }

        /// <summary>
        /// Boardnumber of the result.
        /// </summary>
        public int BoardNumber { get; set; }

        /// <summary>
        /// Denotes for which team the board is played. For instance a board played by
        /// two teams has two results with the scoring side NS and EW.
        /// </summary>
        public B3I_ScoringSide ScoringSide { get; set; }

        /// <summary>
        /// PairPlayer to score; pair that is scored.
        /// </summary>
        public int PairPlayer { get; set; }

        /// <summary>
        /// True if the players of the pair are switched.
        /// </summary>
        public bool PairSwitch { get; set; }

        /// <summary>
        /// Direction of declarer.
        /// </summary>
        public B3I_Direction DeclarerDirection { get; set; }

        /// <summary>
        /// Denomination of bid (C/D/H/S/NT).
        /// </summary>
        public B3I_Denomination Denomination { get; set; }

        /// <summary>
        /// Bid level.
        /// </summary>
        public B3I_ContractLevel Level { get; set; }

        /// <summary>
        /// Stake of bid.
        /// </summary>
        public B3I_Stake Stake { get; set; }

        /// <summary>
        /// Number of tricks won by declarer.
        /// </summary>
        public int TotalTricks { get; set; }

        /// <summary>
        /// Score points of the result.
        /// </summary>
        public int ScorePoints { get; set; }

        /// <summary>
        /// Suit of lead card (Hearts/Diamonds/Clubs/Spades/Unknown).
        /// </summary>
        public B3I_Suit LeadCardSuit { get; set; }

        /// <summary>
        /// Denomination of lead card.
        /// </summary>
        public B3I_CardRank LeadCardCard { get; set; }

        /// <summary>
        /// Indicates if the board has completed.
        /// </summary>
        public sbyte Completed { get; set; }

        /// <summary>
        /// True if the value has been deleted. Deleted BoardResults are kept in the DB, but are never used
        /// </summary>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Source of the BoardResult. Entered by Mates, Scorer based on the Handrecord or calculated by BM3
        /// based on the other results.
        /// </summary>
        public B3I_Source Source { get; set; }
        /// <summary>
        /// Level of suspicion that a result is not legal.
        /// </summary>
        public SuspicionLevel SuspicionLevel { get; set; }

        /// <summary>
        /// A shallow copy. All members are values or enums, so nothing is shared.
        /// </summary>
        public BoardResult Clone()
        {
            return (BoardResult)MemberwiseClone();
        }
        /// <summary>
        /// Returns a string representation of the board result.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return $"Section '{SectionId}', table {TableNumber}, round {RoundNumber}, board {BoardNumber}, scoring side {ScoringSide}";
        }
    }
}
