using Fenrotor.Business.Fenrotor.ZenvaRel;

namespace Fenrotor.Dnn.ZenvaRel
{
    /// <summary>
    /// Names the index view (WikiIndexView) shares with WikiView: query keys, the index panel's
    /// attributes and the module communication WikiView sends for previous/next topics.
    /// </summary>
    public struct WikiParameters
    {
        public const string TopicIdQueryStringParameterName = Constants.TopicQuerystringKey;
        public const string TopicUrlNameQueryStringParameterName = Constants.TopicQuerystringKey;
        public const string ThemeIDQueryStringParameterName = "themeid";

        public const string TreeRootAttribute = "data-tree";
        public const string EditableAttribute = "data-editable";

        public const string ModuleCommunicationSenderIndexProxyView = "ZenvaRel.WikiView.ascx";
        public const string ModuleCommunicationTargetPrevTopic = "ZenvaRel.WikiView.ascx.FindTopicIDByCurrentTopicID";
        public const string ModuleCommunicationTargetNextTopic = "ZenvaRel.WikiView.ascx.FindNextTopicIDByCurrentTopicID";
    }

    public struct WikiConfig
    {
        /// <summary>Definition of the wiki module the index follows.</summary>
        public const string ModuleDefinitionName = Global.ModuleDefinitionsNames.Wiki;
    }

    /// <summary>
    /// Images of the index tree.
    /// </summary>
    public struct wiki_ascx
    {
        public const string IndexIconUrl = "~/DesktopModules/ZenvaRel/images/topic.png";
        public const string IndexFolderIconUrl = "~/DesktopModules/ZenvaRel/images/folder.png";
    }
}
