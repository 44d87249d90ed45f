/*
 * Declares ProductConfig, a class with no members.
 */
namespace EuroDesk.Core.Product;

public class ProductConfig { }
