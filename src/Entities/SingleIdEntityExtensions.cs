namespace BellaLin.Quavovio.EfSqLiteDataProvider.Entities
{
    /// <summary>
    /// Extension methods for entities with a single id.
    /// </summary>
    public static class SingleIdEntityExtensions
    {
        /// <summary>
        /// True if the entity has not been saved yet.
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static bool IsNew(this ISingleIdEntity entity)
        {
            // A zero Id is taken to mean the entity has no stored row yet.
            return entity.Id == 0;
        }
    }
}
