namespace Fenrotor.Business.Fenrotor.ZenvaRel
{
    public partial class MachineController
    {
        /// <summary>
        /// Cache key of a module's loaded embeddings.
        /// </summary>
        private string GetEmbeddingKey(int moduleID)
        {
            return Global.CacheKeys.MachineTopicEmbedding + moduleID.ToString();
        }
    }
}
