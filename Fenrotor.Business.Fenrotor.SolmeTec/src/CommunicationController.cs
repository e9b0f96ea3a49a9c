/*
 * Builds a localized elapsed-time caption from an amount and a unit resource key, returning an
 * empty string when the amount is not positive.
 */
namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    public partial class CommunicationController
    {
        private string GetTimespanCaption(int Amount, int UnitIndex)
        {
            if (Amount > 0)
            {
                // Amount 1 passes an empty string as the first format argument so no count
                // appears; Amount 3 passes 3, and the second argument is the resource text looked
                // up under UnitIndex's digits.
                return System.String.Format(DotNetNuke.Services.Localization.Localization.GetString("BlogComment_EllapsedCaption.Text", Fenrotor.SystemConstants.ResourcesPath), (Amount == 1) ? "" : (object)Amount, DotNetNuke.Services.Localization.Localization.GetString(UnitIndex.ToString(), Fenrotor.SystemConstants.ResourcesPath));
            }
            else
            {
                return "";
            }
        }
    }
}
