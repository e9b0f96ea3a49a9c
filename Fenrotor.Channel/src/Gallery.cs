/*
 * Holds one gallery URL string, listed on a Product.
 */
using System;

namespace Fenrotor.Channel
{
	[Serializable]
	public class Gallery
	{
		public string GalleryUrl { get; set; }
	}
	
}
