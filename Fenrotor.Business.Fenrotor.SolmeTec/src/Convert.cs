namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// The licence SKUs the screens compare ApplicationLicense.SKU with.
    /// </summary>
    public enum LicenseSKUType
    {
        Standard = 1
    }

    public static class Convert
    {
        /// <summary>
        /// The SKU text a licence document carries for the type: the type's name.
        /// </summary>
        public static string ToLicenseSKU(LicenseSKUType licenseSKUType)
        {
            return licenseSKUType.ToString();
        }
    }
}
