/*
 * Contract that returns the ProductConfig synchronously, with no arguments or cancellation token.
 */
namespace EuroDesk.Core.Product;

public interface IProductConfigProvider
{
    ProductConfig Get();
}
