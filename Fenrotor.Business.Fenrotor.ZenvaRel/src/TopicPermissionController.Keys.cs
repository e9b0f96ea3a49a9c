namespace Fenrotor.Business.Fenrotor.ZenvaRel
{
    public partial class TopicPermissionController
    {
        /// <summary>
        /// Cache key of a module's permission rows.
        /// </summary>
        private string GetTopicPermissionsKey(int moduleID)
        {
            return Global.CacheKeys.TopicPermission + moduleID.ToString();
        }
    }
}
