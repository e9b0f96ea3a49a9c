/*
 * A store passed to channels, with its configuration, payment methods and currencies.
 */
using System;
using System.Collections.Generic;

namespace Fenrotor.Channel
{
	[Serializable]
	public class Store
	{
		public Configuration Configuration { get; set; }
		/// <summary>
		/// Both lists start empty, so a new Store has no payment methods or currencies but never a
		/// null list, unless a setter assigns one.
		/// </summary>
		public List<string> PaymentMethods { get; set; } = new List<string>();
		public List<Currency> Currencies { get; set; } = new List<Currency>();
	}
	
}
