/*
 * Maps a category to its ID and a display name; the name goes through ContentLocale.GetValue
 * instead of being copied, and the method returns this for chaining.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class CategoryModel
    {
        public int CategoryID { get; set; }
        public string Name { get; set; }

        public CategoryModel MapCategory(Category category)
        {
            CategoryID = category.CategoryID;
            Name = ContentLocale.GetValue(category.Name);
            return this;
        }
    }
}
