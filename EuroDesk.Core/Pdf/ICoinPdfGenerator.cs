/*
 * Contract for writing PDFs to targetPath: one for a collection coin, one for a catalogue type,
 * and a report covering a list of collection coins.
 */
using EuroDesk.Core.Entities;

namespace EuroDesk.Core.Pdf;

public interface ICoinPdfGenerator
{
    Task GenerateCollectionCoinAsync(CollectionCoin coin, string targetPath, CancellationToken ct = default);
    Task GenerateCoinTypeAsync(CoinType type, string targetPath, CancellationToken ct = default);
    Task GenerateCollectionReportAsync(IReadOnlyList<CollectionCoin> coins, string targetPath, CancellationToken ct = default);
}
