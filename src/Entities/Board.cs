using System.Collections.Generic;

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Entities
{
    /// <summary>
    /// A board dealt at one table in one round of a section. It is keyed by section, table, round
    /// and board number, and can point to a mates board.
    /// </summary>
    public class Board : EntityBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sectionId"></param>
        /// <param name="tableNumber"></param>
        /// <param name="roundNumber"></param>
        /// <param name="boardNumber"></param>
        public Board(int sectionId, int tableNumber, int roundNumber, int boardNumber) : this()
        {
            SectionId = sectionId;
            TableNumber = tableNumber;
            RoundNumber = roundNumber;
            BoardNumber = boardNumber;
        }

        /// <summary>
        /// Parameterless constructor for creation of list items.
        /// </summary>
        public Board()
        {
            // The list starts empty so results can be added at once, with no null check.
            BoardResults = new List<BoardResult>();
        }

        /// <summary>
        /// SectionId.
        /// </summary>
        public int SectionId { get; set; }

        /// <summary>
        /// Table of playing round.
        /// </summary>
        public int TableNumber { get; set; }

        /// <summary>
        /// The playing round for this board.
        /// </summary>
        public int RoundNumber { get; set; }

        /// <summary>
        /// Boardnumber of this board.
        /// </summary>
        public int BoardNumber { get; set; }
        /// <summary>
        /// These four nullable values are the key of MatesBoard. All four are null when the board
        /// has no mate.
        /// </summary>
        public int? MatesBoardSectionId { get; set; }
        public int? MatesBoardTableNumber { get; set; }
        public int? MatesBoardRoundNumber { get; set; }
        public int? MatesBoardBoardNumber { get; set; }
        public Board MatesBoard { get; set; }
        public List<BoardResult> BoardResults { get; set; }
        /// <summary>
        /// Returns a shallow copy with the mate link removed, both the key values and the
        /// navigation. BoardResults is not copied, so the clone and the original share the same
        /// list.
        /// </summary>
        public Board GetMatelessClone()
        {
            Board clone = (Board)MemberwiseClone();
            clone.MatesBoardSectionId = null;
            clone.MatesBoardTableNumber = null;
            clone.MatesBoardRoundNumber = null;
            clone.MatesBoardBoardNumber = null;
            clone.MatesBoard = null;
            return clone;

        }

        /// <summary>
        /// Returns a string representation of the board.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The "boards:" label appears here even though only one board number is shown.
            return $"Section '{SectionId}', table {TableNumber}, round {RoundNumber}, boards: {BoardNumber}";
        }
    }
}
