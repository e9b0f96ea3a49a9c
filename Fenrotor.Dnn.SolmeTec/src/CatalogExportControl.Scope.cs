namespace Fenrotor.Dnn.SolmeTec
{
    /// <summary>
    /// The export's scope, taken from the query string (?ProductID, ?ProductVariantID, ?CategoryID,
    /// ?ProductComponentID); null when absent or not a number.
    /// </summary>
    public partial class CatalogExportControl
    {
        protected int? ProductID
        {
            get { return GetQueryStringID("ProductID"); }
        }

        protected int? ProductVariantID
        {
            get { return GetQueryStringID("ProductVariantID"); }
        }

        protected int? CategoryID
        {
            get { return GetQueryStringID("CategoryID"); }
        }

        protected int? ProductComponentID
        {
            get { return GetQueryStringID("ProductComponentID"); }
        }

        private int? GetQueryStringID(string key)
        {
            int id;
            return int.TryParse(this.Request.QueryString[key], out id) ? id : (int?)null;
        }
    }
}
