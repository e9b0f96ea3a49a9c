/*
 * Category record linked to its parent category by ID, with an XML element as its name.
 */
using System;
using System.Xml.Linq;

namespace Fenrotor.Channel
{
	[Serializable]
	public class Category
	{
		public string CategoryID { get; set; }
		public string ParentCategoryID { get; set; }
		public XElement Name { get; set; }
	}
	
}
