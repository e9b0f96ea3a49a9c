using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Tokens;

namespace Fenrotor.Dnn
{
    /// <summary>
    /// Replaces DNN's [object:property] tokens (portal, tab, user, profile, module, date) in a text.
    /// </summary>
    public static class StringTokenizer
    {
        /// <summary>
        /// The text with its tokens replaced for the module and the user (either may be null) on the
        /// current portal; with debugMessages an unknown property shows an error text in its place.
        /// </summary>
        public static string ReplaceTokens(this string template, ModuleInfo module, UserInfo user, int portalID, bool debugMessages = false)
        {
            var tokenReplace = new TokenReplace(Scope.DefaultSettings)
            {
                AccessingUser = user,
                DebugMessages = debugMessages,
                ModuleId = module == null ? -1 : module.ModuleID
            };
            return tokenReplace.ReplaceEnvironmentTokens(template);
        }
    }
}
