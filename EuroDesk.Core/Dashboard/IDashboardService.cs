/*
 * Contract for dashboard statistics and for the details of one featured coin type, chosen by id.
 */
namespace EuroDesk.Core.Dashboard;

public interface IDashboardService
{
    Task<DashboardStats> GetStatsAsync(CancellationToken ct = default);
    Task<FeaturedCoin> GetFeaturedAsync(Guid coinTypeId, CancellationToken ct = default);
}
