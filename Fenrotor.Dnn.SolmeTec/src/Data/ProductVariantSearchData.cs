/*
 * Carries a single product ID, which is zero when it isn't set.
 */
namespace Fenrotor.Dnn.SolmeTec.Data
{
    public class ProductVariantSearchData
    {
        public int ProductID
        {
            get;
            set;
        }
    }
}
