using System;
using BM3Infrastructure.Enums;
using BellaLin.Bridge.Net5.Domain;
using BellaLin.Bridge.Net5.Extensions;
using BellaLin.Quavovio.DataConnectorClasses.SharedDTO;

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Entities
{
    /// <summary>
    /// Implements an entity that saves info from a (physical) handrecord gathered from Scoring Program Connect or other sources.
    /// The info is optional.
    /// </summary>
    public class Handrecord : EntityBase
    {
        /// <summary>
        /// 255 marks an unknown trick count. Every dd_ value starts at it, and it fits in a byte.
        /// </summary>
        public const byte NoDoubleDummyValue = 255;

        /// <summary>
        /// Only the keys are set here. The hand strings stay null and every dd_ value stays at
        /// NoDoubleDummyValue.
        /// </summary>
        public Handrecord(string scoringGroupEventGuid, int scoringGroupNumber, int boardNumber) : this()
        {
            ScoringGroupEventGuid = scoringGroupEventGuid;
            ScoringGroupNumber = scoringGroupNumber;
            BoardNumber = boardNumber;
        }

        /// <summary>
        /// The hand strings are copied as they are. Trick counts are set only when the DTO says it
        /// has evaluation data.
        /// </summary>
        public Handrecord(string scoringGroupEventGuid, int scoringGroupNumber, HandrecordDTO handrecordDto) :
            this(scoringGroupEventGuid, scoringGroupNumber, handrecordDto.BoardNumber)
        {
            NorthSpades = handrecordDto.NorthSpades;
            NorthHearts = handrecordDto.NorthHearts;
            NorthDiamonds = handrecordDto.NorthDiamonds;
            NorthClubs = handrecordDto.NorthClubs;
            EastSpades = handrecordDto.EastSpades;
            EastHearts = handrecordDto.EastHearts;
            EastDiamonds = handrecordDto.EastDiamonds;
            EastClubs = handrecordDto.EastClubs;
            SouthSpades = handrecordDto.SouthSpades;
            SouthHearts = handrecordDto.SouthHearts;
            SouthDiamonds = handrecordDto.SouthDiamonds;
            SouthClubs = handrecordDto.SouthClubs;
            WestSpades = handrecordDto.WestSpades;
            WestHearts = handrecordDto.WestHearts;
            WestDiamonds = handrecordDto.WestDiamonds;
            WestClubs = handrecordDto.WestClubs;
            // Without evaluation data all trick counts stay at NoDoubleDummyValue.
            if (!handrecordDto.HasHandEvaluationData)
            {
                return;
            }
            // Each value passes through a byte cast, so anything outside 0 to 255 wraps around
            // before it is stored.
            dd_NorthSpades = (byte)handrecordDto.DoubleDummyNorthSpades;
            dd_NorthHearts = (byte)handrecordDto.DoubleDummyNorthHearts;
            dd_NorthDiamonds = (byte)handrecordDto.DoubleDummyNorthDiamonds;
            dd_NorthClubs = (byte)handrecordDto.DoubleDummyNorthClubs;
            dd_NorthNoTrump = (byte)handrecordDto.DoubleDummyNorthNoTrump;
            dd_EastSpades = (byte)handrecordDto.DoubleDummyEastSpades;
            dd_EastHearts = (byte) handrecordDto.DoubleDummyEastHearts;
            dd_EastDiamonds = (byte)handrecordDto.DoubleDummyEastDiamonds;
            dd_EastClubs = (byte)handrecordDto.DoubleDummyEastClubs;
            dd_EastNoTrump = (byte)handrecordDto.DoubleDummyEastNoTrump;
            dd_SouthSpades = (byte)handrecordDto.DoubleDummySouthSpades;
            dd_SouthHearts = (byte)handrecordDto.DoubleDummySouthHearts;
            dd_SouthDiamonds = (byte)handrecordDto.DoubleDummySouthDiamonds;
            dd_SouthClubs = (byte)handrecordDto.DoubleDummySouthClubs;
            dd_SouthNoTrump = (byte)handrecordDto.DoubleDummySouthNoTrump;
            dd_WestSpades = (byte)handrecordDto.DoubleDummyWestSpades;
            dd_WestHearts = (byte)handrecordDto.DoubleDummyWestHearts;
            dd_WestDiamonds = (byte)handrecordDto.DoubleDummyWestDiamonds;
            dd_WestClubs = (byte)handrecordDto.DoubleDummyWestClubs;
            dd_WestNoTrump = (byte)handrecordDto.DoubleDummyWestNoTrump;
        }

        /// <summary>
        /// Each suit is turned into a string with the Cards letters, joined by an empty separator.
        /// </summary>
        public Handrecord(string scoringGroupEventGuid, int scoringGroupNumber, int boardNumber, BridgeHandrecord handrecord) : this(scoringGroupEventGuid, scoringGroupNumber, boardNumber)
        {
            NorthSpades = handrecord.NorthSpades.ToSuitString(Cards, "");
            NorthHearts = handrecord.NorthHearts.ToSuitString(Cards, "");
            NorthDiamonds = handrecord.NorthDiamonds.ToSuitString(Cards, "");
            NorthClubs = handrecord.NorthClubs.ToSuitString(Cards, "");
            EastSpades = handrecord.EastSpades.ToSuitString(Cards, "");
            EastHearts = handrecord.EastHearts.ToSuitString(Cards, "");
            EastDiamonds = handrecord.EastDiamonds.ToSuitString(Cards, "");
            EastClubs = handrecord.EastClubs.ToSuitString(Cards, "");
            SouthSpades = handrecord.SouthSpades.ToSuitString(Cards, "");
            SouthHearts = handrecord.SouthHearts.ToSuitString(Cards, "");
            SouthDiamonds = handrecord.SouthDiamonds.ToSuitString(Cards, "");
            SouthClubs = handrecord.SouthClubs.ToSuitString(Cards, "");
            WestSpades = handrecord.WestSpades.ToSuitString(Cards, "");
            WestHearts = handrecord.WestHearts.ToSuitString(Cards, "");
            WestDiamonds = handrecord.WestDiamonds.ToSuitString(Cards, "");
            WestClubs = handrecord.WestClubs.ToSuitString(Cards, "");
            // double dummy results
            if (!handrecord.OptimalTricksNorthSpades.HasValue)
            {
                return;
            }
            dd_NorthSpades = (byte)handrecord.OptimalTricksNorthSpades.Value;
            dd_NorthHearts = (byte)handrecord.OptimalTricksNorthHearts.Value;
            dd_NorthDiamonds = (byte)handrecord.OptimalTricksNorthDiamonds.Value;
            dd_NorthClubs = (byte)handrecord.OptimalTricksNorthClubs.Value;
            dd_NorthNoTrump = (byte)handrecord.OptimalTricksNorthNoTrump.Value;
            dd_EastSpades = (byte)handrecord.OptimalTricksEastSpades.Value;
            dd_EastHearts = (byte)handrecord.OptimalTricksEastHearts.Value;
            dd_EastDiamonds = (byte)handrecord.OptimalTricksEastDiamonds.Value;
            dd_EastClubs = (byte)handrecord.OptimalTricksEastClubs.Value;
            dd_EastNoTrump = (byte)handrecord.OptimalTricksEastNoTrump.Value;
            dd_SouthSpades = (byte)handrecord.OptimalTricksSouthSpades.Value;
            dd_SouthHearts = (byte)handrecord.OptimalTricksSouthHearts.Value;
            dd_SouthDiamonds = (byte)handrecord.OptimalTricksSouthDiamonds.Value;
            dd_SouthClubs = (byte)handrecord.OptimalTricksSouthClubs.Value;
            dd_SouthNoTrump = (byte)handrecord.OptimalTricksSouthNoTrump.Value;
            dd_WestSpades = (byte)handrecord.OptimalTricksWestSpades.Value;
            dd_WestHearts = (byte)handrecord.OptimalTricksWestHearts.Value;
            dd_WestDiamonds = (byte)handrecord.OptimalTricksWestDiamonds.Value;
            dd_WestClubs = (byte)handrecord.OptimalTricksWestClubs.Value;
            dd_WestNoTrump = (byte)handrecord.OptimalTricksWestNoTrump.Value;

        }
        #region definitions
        /// <summary>
        /// Double dummy tricks result by declarer and suit of contract or 
        /// <see cref="NoDoubleDummyValue"/> when not available.
        /// </summary>
        public int dd_NorthSpades { get; set; } = NoDoubleDummyValue;
        /// <summary>
        /// Double dummy tricks result by declarer and suit of contract or 
        /// <see cref="NoDoubleDummyValue"/> when not available.
        /// </summary>
        public int dd_NorthHearts { get; set; } = NoDoubleDummyValue;
        /// <summary>
        /// Double dummy tricks result by declarer and suit of contract or 
        /// <see cref="NoDoubleDummyValue"/> when not available.
        /// </summary>
        public int dd_NorthDiamonds { get; set; } = NoDoubleDummyValue;
        /// <summary>
        /// Double dummy tricks result by declarer and suit of contract or 
        /// <see cref="NoDoubleDummyValue"/> when not available.
        /// </summary>
        public int dd_NorthClubs { get; set; } = NoDoubleDummyValue;
        /// <summary>
        /// Double dummy tricks result by declarer and suit of contract or 
        /// <see cref="NoDoubleDummyValue"/> when not available.
        /// </summary>
        public int dd_NorthNoTrump { get; set; } = NoDoubleDummyValue;
        /// <summary>
        /// Double dummy tricks result by declarer and suit of contract or 
        /// <see cref="NoDoubleDummyValue"/> when not available.
        /// </summary>
        public int dd_EastSpades { get; set; } = NoDoubleDummyValue;
        /// <summary>
        /// Double dummy tricks result by declarer and suit of contract or 
        /// <see cref="NoDoubleDummyValue"/> when not available.
        /// </summary>
        public int dd_EastHearts { get; set; } = NoDoubleDummyValue;
        /// <summary>
        /// Double dummy tricks result by declarer and suit of contract or 
        /// <see cref="NoDoubleDummyValue"/> when not available.
        /// </summary>
        public int dd_EastDiamonds { get; set; } = NoDoubleDummyValue;
        /// <summary>
        /// Double dummy tricks result by declarer and suit of contract or 
        /// <see cref="NoDoubleDummyValue"/> when not available.
        /// </summary>
        public int dd_EastClubs { get; set; } = NoDoubleDummyValue;
        /// <summary>
        /// Double dummy tricks result by declarer and suit of contract or 
        /// <see cref="NoDoubleDummyValue"/> when not available.
        /// </summary>
        public int dd_EastNoTrump { get; set; } = NoDoubleDummyValue;
        /// <summary>
        /// Double dummy tricks result by declarer and suit of contract or 
        /// <see cref="NoDoubleDummyValue"/> when not available.
        /// </summary>
        public int dd_SouthSpades { get; set; } = NoDoubleDummyValue;
        /// <summary>
        /// Double dummy tricks result by declarer and suit of contract or 
        /// <see cref="NoDoubleDummyValue"/> when not available.
        /// </summary>
        public int dd_SouthHearts { get; set; } = NoDoubleDummyValue;
        /// <summary>
        /// Double dummy tricks result by declarer and suit of contract or 
        /// <see cref="NoDoubleDummyValue"/> when not available.
        /// </summary>
        public int dd_SouthDiamonds { get; set; } = NoDoubleDummyValue;
        /// <summary>
        /// Double dummy tricks result by declarer and suit of contract or 
        /// <see cref="NoDoubleDummyValue"/> when not available.
        /// </summary>
        public int dd_SouthClubs { get; set; } = NoDoubleDummyValue;
        /// <summary>
        /// Double dummy tricks result by declarer and suit of contract or 
        /// <see cref="NoDoubleDummyValue"/> when not available.
        /// </summary>
        public int dd_SouthNoTrump { get; set; } = NoDoubleDummyValue;
        /// <summary>
        /// Double dummy tricks result by declarer and suit of contract or 
        /// <see cref="NoDoubleDummyValue"/> when not available.
        /// </summary>
        public int dd_WestSpades { get; set; } = NoDoubleDummyValue;
        /// <summary>
        /// Double dummy tricks result by declarer and suit of contract or 
        /// <see cref="NoDoubleDummyValue"/> when not available.
        /// </summary>
        public int dd_WestHearts { get; set; } = NoDoubleDummyValue;
        /// <summary>
        /// Double dummy tricks result by declarer and suit of contract or 
        /// <see cref="NoDoubleDummyValue"/> when not available.
        /// </summary>
        public int dd_WestDiamonds { get; set; } = NoDoubleDummyValue;
        /// <summary>
        /// Double dummy tricks result by declarer and suit of contract or 
        /// <see cref="NoDoubleDummyValue"/> when not available.
        /// </summary>
        public int dd_WestClubs { get; set; } = NoDoubleDummyValue;
        /// <summary>
        /// Double dummy tricks result by declarer and suit of contract or 
        /// <see cref="NoDoubleDummyValue"/> when not available.
        /// </summary>
        public int dd_WestNoTrump { get; set; } = NoDoubleDummyValue;

        #endregion
        /// <summary>
        /// Constructor with no parameter.
        /// </summary>
        public Handrecord()
        {
        }

        /// <summary>
        /// Returns a <see cref="BridgeHandrecord"/> object with the cards of this instance.
        /// </summary>
        /// <returns></returns>
        public BridgeHandrecord GetHandrecord()
        {
            // This is the reverse of the constructor conversion. Both directions use Cards, so
            // changing that constant affects reading and writing alike.
            return new BridgeHandrecord()
            {
                NorthSpades = this.NorthSpades.ToCardEnum(Cards),
                NorthHearts = this.NorthHearts.ToCardEnum(Cards),
                NorthDiamonds = this.NorthDiamonds.ToCardEnum(Cards),
                NorthClubs = this.NorthClubs.ToCardEnum(Cards),
                EastSpades = this.EastSpades.ToCardEnum(Cards),
                EastHearts = this.EastHearts.ToCardEnum(Cards),
                EastDiamonds = this.EastDiamonds.ToCardEnum(Cards),
                EastClubs = this.EastClubs.ToCardEnum(Cards),
                SouthSpades = this.SouthSpades.ToCardEnum(Cards),
                SouthHearts = this.SouthHearts.ToCardEnum(Cards),
                SouthDiamonds = this.SouthDiamonds.ToCardEnum(Cards),
                SouthClubs = this.SouthClubs.ToCardEnum(Cards),
                WestSpades = this.WestSpades.ToCardEnum(Cards),
                WestHearts = this.WestHearts.ToCardEnum(Cards),
                WestDiamonds = this.WestDiamonds.ToCardEnum(Cards),
                WestClubs = this.WestClubs.ToCardEnum(Cards),
            };
        }
        /// <summary>
        /// The scoringgroup linked to this handrecord.
        /// </summary>
        public string ScoringGroupEventGuid { get; set; }
        /// <summary>
        /// Number of the scoringgroup linked to this handrecord.
        /// </summary>
        public int ScoringGroupNumber { get; set; }
        /// <summary>
        /// Boardnumber of the handrecord.
        /// </summary>
        public int BoardNumber { get; set; }
        /// <summary>
        /// The event of the handrecord (the scoringgroup's event); not stored.
        /// </summary>
        public string EventGuid => ScoringGroupEventGuid;
        /// <summary>
        /// The number of the handrecord (its boardnumber); not stored.
        /// </summary>
        public int HandrecordNumber => BoardNumber;
        /// <summary>
        /// Gets if the handrecord has data for double dummy evaluation of the hands.
        /// </summary>
        /// <returns></returns>
        public bool HasHandEvaluationData()
        {
            // Only North spades is checked. Both constructors either set all twenty values or none
            // of them.
            return dd_NorthSpades != NoDoubleDummyValue;
        }
        /// <summary>
        /// The spades of the Northern hand.
        /// </summary>
        public string NorthSpades { get; set; }
        /// <summary>
        /// The hearts of the Northern hand.
        /// </summary>
        public string NorthHearts { get; set; }

        /// <summary>
        /// The diamonds of the Northern hand.
        /// </summary>
        public string NorthDiamonds { get; set; }

        /// <summary>
        /// The clubs of the Northern hand.
        /// </summary>
        public string NorthClubs { get; set; }

        /// <summary>
        /// The spades of the Eastern hand.
        /// </summary>
        public string EastSpades { get; set; }

        /// <summary>
        /// The hearts of the Eastern hand.
        /// </summary>
        public string EastHearts { get; set; }

        /// <summary>
        /// The diamonds of the Eastern hand.
        /// </summary>
        public string EastDiamonds { get; set; }

        /// <summary>
        /// The clubs of the Eastern hand.
        /// </summary>
        public string EastClubs { get; set; }

        /// <summary>
        /// The spades of the Southern hand.
        /// </summary>
        public string SouthSpades { get; set; }

        /// <summary>
        /// The hearts of the Southern hand.
        /// </summary>
        public string SouthHearts { get; set; }

        /// <summary>
        /// The diamonds of the Southern hand.
        /// </summary>
        public string SouthDiamonds { get; set; }

        /// <summary>
        /// The clubs of the Southern hand.
        /// </summary>
        public string SouthClubs { get; set; }

        /// <summary>
        /// The spades of the Western hand.
        /// </summary>
        public string WestSpades { get; set; }

        /// <summary>
        /// The hearts of the Western hand.
        /// </summary>
        public string WestHearts { get; set; }
        /// <summary>
        /// The diamonds of the Western hand.
        /// </summary>
        public string WestDiamonds { get; set; }
        /// <summary>
        /// The clubs of the Western hand.
        /// </summary>
        public string WestClubs { get; set; }
        /// <summary>
        /// Source of the handrecord.
        /// </summary>
        public B3I_Source Source { get; set; }
        /// <summary>
        /// Card letters used to convert the suits.
        /// </summary>
        public const string Cards = @"A,K,Q,J,10;T,9,8,7,6,5,4,3,2";
    }
}
