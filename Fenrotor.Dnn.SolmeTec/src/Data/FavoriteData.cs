/*
 * Subclasses the business-layer Favorite type and adds no members of its own.
 */
namespace Fenrotor.Dnn.SolmeTec.Data
{
    public class FavoriteData : Fenrotor.Business.Fenrotor.SolmeTec.Favorite
    {
    }
}
