namespace Fenrotor.Common
{
    /// <summary>The block module's query string keys, module setting names and product key.</summary>
    public static class Constants
    {
        /// <summary>Query string key of the content being edited.</summary>
        public const string ContentIdQSKey = "ContentID";

        /// <summary>Query string key of the editor's width.</summary>
        public const string WidthQSKey = "Width";

        /// <summary>Module setting: replace [tokens] in the shown HTML (written by BlockSettings).</summary>
        public const string TokenReplaceSetting = "TokenReplace";

        /// <summary>Module setting: how many versions are kept (written by BlockSettings).</summary>
        public const string MaxVersionsSetting = "VersionMax";

        /// <summary>The product a licence must be valid for.</summary>
        public const string ControlProductKey = "Fenrotor.Dnn.DrameLor";
    }
}
