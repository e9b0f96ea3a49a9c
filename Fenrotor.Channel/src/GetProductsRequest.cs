/*
 * Paging and date-range filter for a product list; every field is nullable and may be left unset.
 */
using System;

namespace Fenrotor.Channel
{
	public class GetProductsRequest
	{
		public int? PageSize { get; set; }
		public int? PageNumber { get; set; }
		public DateTime? StartDate { get; set; }
		public DateTime? StopDate { get; set; }
	}
}
