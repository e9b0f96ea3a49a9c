/*
 * Subclasses the business-layer ProductVariant type and adds no members of its own.
 */
namespace Fenrotor.Dnn.SolmeTec.Data
{
    public class ProductVariantData : Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant
    {
    }
}
