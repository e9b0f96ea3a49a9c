using Fenrotor.Business.Fenrotor.ZenvaRel;

namespace Fenrotor.Dnn.ZenvaRel
{
    /// <summary>
    /// Control keys, query string keys and formats the wiki screens share. The topic key is the
    /// one WikiView reads ("WikiTopic"); the parent topic and return URL keys are the ones
    /// TopicControl reads.
    /// </summary>
    public struct Constants
    {
        // Control keys (EditUrl)
        public const string AddComment = "AddComment";
        public const string AddTopic = "AddTopic";
        public const string EditTopic = "EditTopic";
        public const string PermissionTopic = "PermissionTopic";
        public const string TrunkTopics = "TrunkTopics";

        // Query string keys
        public const string TopicQuerystringKey = "WikiTopic";
        public const string ParentTopicQuerystringKey = "ptid";
        public const string PermissionTopicQuerystringKey = "topicId";
        public const string ReturnUrlQuerystringKey = "rtnurl";
        public const string TrackingTopicQuerystringKey = "topic";
        public const string SearchTextQuerystringKey = "query";
        public const string AllowSearchQuerystringKey = SearchTextQuerystringKey;
        public const string LatestPageListQuerystringKey = Global.QueryStringKeys.SearchResultPageViewNumber;
        public const string ViewModeQuerystringKey = Global.QueryStringKeys.PageViewMode;
        public const string CommentTopicQuerystringKey = Global.QueryStringKeys.TopicID;
        public const string CommentQuerystringKey = Global.QueryStringKeys.CommentID;
        public const string ParentCommentQuerystringKey = Global.QueryStringKeys.ParentCommentID;

        // Query string values (PageViewMode compares them lowercased)
        public const string TopicViewModeQuerystringValue = "topic";
        public const string SectionViewModeQuerystringValue = "section";
        public const string PageBreakQuerystringKey = "pagebreak";

        /// <summary>Numeric key of a topic's search document (ZenvaRelController).</summary>
        public const string NumericKey = "TopicID";

        public const string TopicUpdateDateFormat = "D";

        public const string LocalResourceFile = Global.FilePaths.LocalSharedResourceFile;
    }
}
