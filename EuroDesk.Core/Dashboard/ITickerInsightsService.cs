/*
 * Contract that returns a single TickerInsights snapshot of catalogue and collection figures.
 */
namespace EuroDesk.Core.Dashboard;

public interface ITickerInsightsService
{
    Task<TickerInsights> GetAsync(CancellationToken ct = default);
}
