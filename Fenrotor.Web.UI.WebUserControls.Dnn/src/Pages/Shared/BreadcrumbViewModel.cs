/*
 * Holds an ordered list of name and URL pairs; Add appends them in call order, and that is the
 * order Items keeps.
 */
namespace Fenrotor.Web.UI.WebUserControls.Dnn.Pages.Shared
{
    using System.Collections.Generic;

    public class BreadcrumbViewModel
    {
        public BreadcrumbViewModel()
        {
            Items = new List<BreadcrumbItem>();
        }

        public void OnPost()
        {
        }

        public List<BreadcrumbItem> Items { get; set; }

        public void Add(string name, string url)
        {
            Items.Add(new BreadcrumbItem(name, url));
        }

        /// <summary>
        /// The parameterless constructor allows an item to be created first and have its properties
        /// set afterwards.
        /// </summary>
        public class BreadcrumbItem
        {
            public BreadcrumbItem()
            {
            }

            public BreadcrumbItem(string name, string url)
            {
                this.Name = name;
                this.Url = url;
            }

            public string Name { get; set; }

            public string Url { get; set; }
        }
    }
}
