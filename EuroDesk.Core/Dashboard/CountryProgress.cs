/*
 * Per-country tally of owned types against catalogue types, for example 12 of 40.
 */
namespace EuroDesk.Core.Dashboard;

public record CountryProgress(string Country, int OwnedTypes, int CatalogueTypes);
