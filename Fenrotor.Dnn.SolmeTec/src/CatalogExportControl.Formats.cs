using System.Globalization;

namespace Fenrotor.Dnn.SolmeTec
{
    public partial class CatalogExportControl
    {
        // The date format of the exported sheets, the one the other export pieces write
        // ("yyyy-MM-dd HH:mm:ss"), and the culture they are written in.
        private static class Functions
        {
            public const string ServerSideDateTime = "yyyy-MM-dd HH:mm:ss";
        }

        private static class CsvFile
        {
            public const string DatabaseFormat = Functions.ServerSideDateTime;
        }

        private static class Config
        {
            public static readonly CultureInfo INVARIANT_CULTURE_INFO = CultureInfo.InvariantCulture;
        }
    }
}
