/*
 * Contract for trays laid out as grids of rows and columns that hold collection coins. It covers
 * the trays themselves and the placement of coins at positions, including coins that are in no
 * tray. Every call is async and takes an optional cancellation token.
 */
using EuroDesk.Core.Entities;

namespace EuroDesk.Core.Trays;

public interface ITrayService
{
    Task<IReadOnlyList<Tray>> GetAllAsync(CancellationToken ct = default);
    Task<Guid> CreateAsync(string name, int rows, int columns, string? location, CancellationToken ct = default);
    Task RenameAsync(Guid id, string name, string? location, CancellationToken ct = default);
    Task DeleteAsync(Guid id, CancellationToken ct = default);
    Task<IReadOnlyList<CollectionCoin>> GetTrayCoinsAsync(Guid trayId, CancellationToken ct = default);
    Task<IReadOnlyList<CollectionCoin>> GetUnassignedAsync(CancellationToken ct = default);
    Task AssignAsync(Guid coinId, Guid trayId, int position, CancellationToken ct = default);
    Task UnassignAsync(Guid coinId, CancellationToken ct = default);
}
