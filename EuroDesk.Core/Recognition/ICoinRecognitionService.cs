/*
 * Ranks catalogue entries against a query image, either one-sided or as an obverse plus reverse
 * pair. topN defaults to five.
 */
namespace EuroDesk.Core.Recognition;

public interface ICoinRecognitionService
{
    IReadOnlyList<CoinMatch> Match(string queryImagePath, IEnumerable<CoinImageEntry> catalogue, int topN = 5);

    IReadOnlyList<CoinMatch> MatchTwoSided(
        string obverseImagePath,
        string reverseImagePath,
        IEnumerable<CoinSidedEntry> catalogue,
        int topN = 5);
}
