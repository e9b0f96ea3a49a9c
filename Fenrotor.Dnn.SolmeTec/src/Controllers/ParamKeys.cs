namespace Fenrotor.Dnn.SolmeTec.Controllers
{
    /// <summary>Route value names the manage-order links carry; the single-order view receives them
    /// as its salesOrder and tabUrl arguments.</summary>
    internal static class ParamKeys
    {
        public const string Guid = "salesOrder";
        public const string TabUrl = "tabUrl";
    }
}
