// Stands in for outside code: the maker's bridge library (BellaLin.Bridge.Net5).
using BellaLin.Bridge.Net5.Domain;

namespace BellaLin.Bridge.Net5.Extensions;

/// <summary>
/// Converts suit holdings to and from text. A card list such as "A,K,Q,J,10;T,9,8,7,6,5,4,3,2" names the
/// ranks from high to low, split by ','; ';' separates spellings of one rank, the first is the one written.
/// </summary>
public static class CardExtensions
{
    /// <summary>The ranks held, high to low, each in its first spelling, joined by <paramref name="separator"/>; void gives "".</summary>
    public static string ToSuitString(this SuitHolding suit, string cards, string separator)
    {
        var ranks = ParseRanks(cards);
        return string.Join(separator, ranks.Where(rank => suit.HasFlag(rank.Flag)).Select(rank => rank.Spellings[0]));
    }

    /// <summary>
    /// Reads a holding in any spelling of <paramref name="cards"/>, case-insensitive, longest spelling first;
    /// characters that spell no rank (separators, "-") are skipped. Null or "" is a void.
    /// </summary>
    public static SuitHolding ToCardEnum(this string suit, string cards)
    {
        var holding = SuitHolding.None;
        if (string.IsNullOrEmpty(suit))
        {
            return holding;
        }
        var spellings = ParseRanks(cards)
            .SelectMany(rank => rank.Spellings.Select(spelling => (Text: spelling, rank.Flag)))
            .OrderByDescending(spelling => spelling.Text.Length)
            .ToList();
        for (var position = 0; position < suit.Length;)
        {
            var match = spellings.FirstOrDefault(spelling => position + spelling.Text.Length <= suit.Length &&
                string.Compare(suit, position, spelling.Text, 0, spelling.Text.Length, StringComparison.OrdinalIgnoreCase) == 0);
            holding |= match.Text == null ? SuitHolding.None : match.Flag;
            position += match.Text?.Length ?? 1;
        }
        return holding;
    }

    private static List<(string[] Spellings, SuitHolding Flag)> ParseRanks(string cards)
    {
        var ranks = cards.Split(',');
        return ranks
            .Select((rank, index) => (rank.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries),
                (SuitHolding)(1 << (ranks.Length - 1 - index))))
            .ToList();
    }
}
