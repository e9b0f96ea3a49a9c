/*
 * Subclasses the business-layer Product type and adds no members of its own.
 */
namespace Fenrotor.Dnn.SolmeTec.Data
{
    public class ProductData : Fenrotor.Business.Fenrotor.SolmeTec.Product
    {
    }
}
