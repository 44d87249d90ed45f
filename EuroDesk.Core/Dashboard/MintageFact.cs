/*
 * Pairs a coin type with one year and that year's mintage, held as a long.
 */
using EuroDesk.Core.Entities;

namespace EuroDesk.Core.Dashboard;

public record MintageFact(CoinType Type, int Year, long Mintage);
