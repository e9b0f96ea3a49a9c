/*
 * Abstract base for a sales channel, with one virtual method per operation. Each takes its own
 * request type and returns its own response type. Every base method throws
 * NotImplementedException, so a subclass overrides only the operations its channel supports.
 */
using System;

namespace Fenrotor.Channel
{
	/// <summary>
	/// Calling an operation that the subclass does not override throws NotImplementedException
	/// instead of returning a response with an error code.
	/// </summary>
	public abstract class Trader
	{
		#region Methods

		public virtual GetCategoriesResponse GetCategories(GetCategoriesRequest request)
		{
			throw new NotImplementedException();
		}

		public virtual GetProductResponse GetProduct(GetProductRequest request)
		{
			throw new NotImplementedException();
		}

		public virtual GetProductsResponse GetProducts(GetProductsRequest request)
		{
			throw new NotImplementedException();
		}
		/// <summary>
		/// Publishes a batch, while Insert, Update and Delete act on one product at a time through
		/// the external ID.
		/// </summary>
		public virtual PublishProductsResponse PublishProducts(PublishProductsRequest request)
		{
			throw new NotImplementedException();
		}

		public virtual InsertProductResponse InsertProduct(InsertProductRequest request)
		{
			throw new NotImplementedException();
		}

		public virtual UpdateProductResponse UpdateProduct(UpdateProductRequest request)
		{
			throw new NotImplementedException();
		}

		public virtual DeleteProductResponse DeleteProduct(DeleteProductRequest request)
		{
			throw new NotImplementedException();
		}

		public virtual GetShippingMethodsResponse GetShippingMethods(GetShippingMethodsRequest request)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
	
}
