using System;
using System.ComponentModel.DataAnnotations;

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Entities
{
    /// <summary>
    /// Entity base class.
    /// </summary>
    public abstract class EntityBase
    {
        /// <summary>
        /// Constructor. Set creation and modification time.
        /// </summary>
        public EntityBase()
        {
            // Both dates come from the local clock. Constructors that copy from models may
            // overwrite them afterwards.
            CreateDate = DateTime.Now;
            ModifyDate = DateTime.Now;
        }

        /// <summary>
        /// Datetime the entity was created.
        /// </summary>
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Datetime the entity was modified.
        /// </summary>
        public DateTime ModifyDate { get; set; }

        /// <summary>
        /// Result provided by the Add or Update method.
        /// </summary>
        public enum AddOrUpdateResult
        {
            /// <summary>
            /// Zero is the default, so a result that was never assigned reads as NotSetOrDefault.
            /// </summary>
            NotSetOrDefault = 0,
            Updated = 1,
            Added = 2
        }
    }
}
