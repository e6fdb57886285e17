/*
 * Models one round at one table of a section and owns its boards and movements. The DTO
 * constructor creates one Board per board number in the DTO's range and a single Original movement
 * carrying pair and team numbers. It can also link each board to a team-mates' board. Clone copies
 * the round shallowly.
 */
using BellaLin.Quavovio.DataConnectorClasses.SharedDTO;

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Entities;

public class Round : EntityBase {
    public Round()
        => (Movements, Boards) = ([], []);

    public Round(int sectionId, int tableNumber, int roundNumber)
        : this() {
        SectionId = sectionId;
        TableNumber = tableNumber;
        RoundNumber = roundNumber;
    }

    public Round(RoundDTO roundDTO, int sectionId = 0, (RoundDTO matesRoundData, int matesSectionId) matesRoundData = default)
        : this(sectionId, roundDTO.TableNumber, roundDTO.RoundNumber) {
        // The range is inclusive, so low 4 and high 6 yield boards 4, 5 and 6. A high number below
        // the low one yields no boards.
        for (int boardNumber = roundDTO.LowBoardNumber; boardNumber <= roundDTO.HighBoardNumber; boardNumber++) {
            var board = new Board(sectionId, roundDTO.TableNumber, roundDTO.RoundNumber, boardNumber);
            // Only when mates data is given is each board linked to the board with the same number
            // at the mates' section, table and round. The default leaves these links unset.
            if (matesRoundData.matesRoundData != null) {
                var md = matesRoundData.matesRoundData;
                board.MatesBoardSectionId = matesRoundData.matesSectionId;
                board.MatesBoardTableNumber = md.TableNumber;
                board.MatesBoardRoundNumber = md.RoundNumber;
                board.MatesBoardBoardNumber = boardNumber;
            }
            Boards.Add(board);
        }
        Movements.Add(new Movement(sectionId, roundDTO.TableNumber, roundDTO.RoundNumber) {
            PairNorthSouth = roundDTO.PairNS,
            PairEastWest = roundDTO.PairEW,
            TeamNS = roundDTO.TeamNS,
            TeamEW = roundDTO.TeamEW
        });
    }

    public int SectionId { get; set; }
    public int TableNumber { get; set; }
    public int RoundNumber { get; set; }

    public List<Movement> Movements { get; set; }
    public List<Board> Boards { get; set; }

    public IEnumerable<BoardResult> GetBoardResults() => Boards.SelectMany(board => board.BoardResults);
    public IEnumerable<int> GetBoardNumbers() => Boards.Select(board => board.BoardNumber);
    /// <summary>
    /// SingleOrDefault throws if two movements share the moment and returns null when none has it.
    /// </summary>
    public Movement GetMovement(B3I_Moment moment = B3I_Moment.Original) => Movements.SingleOrDefault(movement => movement.Moment == moment);

    public Round Clone(bool clearChildren = false) {
        // MemberwiseClone shares the Boards and Movements lists with the original, unless
        // clearChildren replaces them with new empty lists.
        var round = (Round)MemberwiseClone();
        if (clearChildren) {
            round.Boards = [];
            round.Movements = [];
        }
        return round;
    }

    public override string ToString() => $"Section '{SectionId}', table {TableNumber}, round {RoundNumber}";
}
