/*
 * Subclasses the business-layer WishListDetail type and adds no members of its own.
 */
namespace Fenrotor.Dnn.SolmeTec.Data
{
    public class WishListDetailData : Fenrotor.Business.Fenrotor.SolmeTec.WishListDetail
    {
    }
}
