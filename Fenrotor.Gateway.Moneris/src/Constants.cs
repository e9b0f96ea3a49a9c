namespace Fenrotor.Gateway.Moneris
{
    /// <summary>
    /// Fixed values MonerisProcessor sends: the gateway hosts, the crypt type for each payment
    /// channel, and the pattern that splits a street line into number (group 1) and name (group 2).
    /// </summary>
    internal static class Constants
    {
        public const string MonerisHostTest = "esqa.moneris.com";
        public const string MonerisHostProduction = "www3.moneris.com";

        // Crypt types: 1 = mail or telephone order, 7 = SSL-enabled merchant (web).
        public const string MonerisPaymentChannelPhone = "1";
        public const string MonerisPaymentChannelFax = "1";
        public const string MonerisPaymentChannelMail = "1";
        public const string MonerisPaymentChannelWeb = "7";
        public const string MonerisPaymentChannelMobile = "7";

        public const string RegexpStreetParser = @"^\s*(\d+[A-Za-z]?)\s+(.+)$";
    }
}
