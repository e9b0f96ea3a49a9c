namespace Fenrotor.Framework
{
    /// <summary>
    /// Script keys and query string tokens of the store's client side (the checkout's address form).
    /// </summary>
    public static class Global
    {
        public static class Javascript
        {
            /// <summary>
            /// The key and the module-relative file of the address form script.
            /// </summary>
            public const string AddressIndex = "AddressIndex";
            public const string AddressIndexFilename = "Resources/Scripts/AddressIndex.js";

            /// <summary>
            /// Sets the client state of one control, named by its ID in place of the token.
            /// </summary>
            public const string StateInitialize = "window.StorefrontState = window.StorefrontState || {}; window.StorefrontState['" + JavascriptTokens.ReplaceableTokenID + "'] = {};";
        }

        public static class ClientScriptBlockKeys
        {
            public static class Javascript
            {
                public const string StateInitialize = "StateInitialize";
            }
        }

        public static class JavascriptTokens
        {
            public const string ReplaceableTokenID = "[ID]";
        }

        public static class QueryStringTokens
        {
            public const string EqualSign = "=";

            /// <summary>
            /// Put between the return URL key and its value.
            /// </summary>
            public const string RedirectReturnUrl = EqualSign;
        }
    }
}
