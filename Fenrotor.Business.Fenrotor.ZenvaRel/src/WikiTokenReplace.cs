/*
 * Runs token replacement with a caller-supplied object under a custom caption, with angle-bracket
 * token tags switched to square brackets during the pass and then switched back.
 */
namespace Fenrotor.Business.Fenrotor.ZenvaRel;

using DotNetNuke.Services.Tokens;
using System;

[Serializable]
public class WikiTokenReplace : TokenReplace
{
    public string ReplaceCustomTokens(string strSourceText, IPropertyAccess topic, string CustomCaption)
    {
        string str = strSourceText.Replace("<token=", "[token=").Replace("<TOKEN=", "[TOKEN=").Replace("</token>", "[/token]").Replace("</TOKEN>", "[/TOKEN]");
        // Must come before ReplaceTokens so the caption resolves against topic; a null
        // CustomCaption throws here.
        base.PropertySource[CustomCaption.ToLower()] = topic;
        str = this.ReplaceTokens(str);
        return str.Replace("[token=", "<token=").Replace("[TOKEN=", "<TOKEN=").Replace("[/token]", "</token>").Replace("[/TOKEN]", "</TOKEN>");
    }
}
