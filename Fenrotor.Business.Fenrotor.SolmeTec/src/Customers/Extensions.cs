namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    public static class EntityExtensions
    {
        /// <summary>
        /// A detached copy of the entity made with its data contract (Prototype.CloneWithDataContract),
        /// as the controllers keep it in the cache.
        /// </summary>
        public static T CloneWithDataContract<T>(this T source)
        {
            return global::Fenrotor.Prototype.CloneWithDataContract<T>(source);
        }
    }
}
