/*
 * Holds a search query, a result limit and an optional seller ID; MaxItems is zero when it isn't
 * set.
 */
namespace Fenrotor.Dnn.SolmeTec.Data
{
    public class ProductSearchData
    {
        public string Query
        {
            get;
            set;
        }

        public int MaxItems
        {
            get;
            set;
        }

        public int? SellerID
        {
            get;
            set;
        }
    }
}
