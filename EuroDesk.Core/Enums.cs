/*
 * Shared enumerations for coin kind, culture, collection status, image side and provenance event
 * type. Each member has an explicit number, so its value stays fixed even if members are
 * reordered.
 */
namespace EuroDesk.Core;

public enum CoinKind
{
    Unknown = 0,
    Circulation = 1,
    Commemorative2Euro = 2
}

public enum CoinCulture
{
    Unknown = 0,
    RomanImperial = 1,
    RomanRepublican = 2,
    Gaulish = 3,
    Greek = 4,
    Byzantine = 5,
    RomanProvincial = 6
}

/// <summary>
/// Unlike the other enums here, CoinStatus has no Unknown member, so default(CoinStatus) is Owned.
/// </summary>
public enum CoinStatus
{
    Owned = 0,
    Wanted = 1,
    Unidentified = 2,
    ForSale = 3,
    Sold = 4
}

public enum ImageSide
{
    Unknown = 0,
    Obverse = 1,
    Reverse = 2,
    Edge = 3,
    Other = 4
}

public enum ProvenanceEventType
{
    Unknown = 0,
    PrivateCollection = 1,
    Auction = 2,
    Dealer = 3,
    Gift = 4,
    Inheritance = 5,
    Find = 6,
    Acquisition = 7
}
