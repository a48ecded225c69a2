/*
 * Declares product lookups: the whole list, a refresh that reports success, and a single product
 * by id, each with an optional cancellation token.
 */
using BELVIRIA.Shared.Models.DB;

namespace BELVIRIA.Shared.Services.Interface;

/// <summary>
///   get products from webapi.
/// </summary>
public interface IProductLists
{
  ValueTask<IEnumerable<Product>?> GetProductsAsync(CancellationToken? token = null);


  Task<bool> RefreshProductsAsync(CancellationToken? token = null);

  ValueTask<Product?> GetProductAsync(int id, CancellationToken? token = null);
}
