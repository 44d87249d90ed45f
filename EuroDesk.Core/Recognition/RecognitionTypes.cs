/*
 * Declares three recognition classes, each of them without members.
 */
namespace EuroDesk.Core.Recognition;

public class CoinMatch { }
public class CoinImageEntry { }
public class CoinSidedEntry { }
