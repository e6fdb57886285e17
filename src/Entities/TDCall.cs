/*
 * Holds one call record as a plain entity, linking a section, table, direction and round to a
 * timestamp and status; the class adds no logic of its own beyond auto-properties.
 */
namespace BellaLin.Quavovio.EfSqLiteDataProvider.Entities
{
    public class TDCall : EntityBase
    {
        public TDCall()
        {
        }

        public int Id
        {
            get;
            set;
        }

        public int SectionId
        {
            get;
            set;
        }

        public int TableNumber
        {
            get;
            set;
        }

        public BM3Infrastructure.Enums.B3I_Direction Direction
        {
            get;
            set;
        }

        public int RoundNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Stored as a plain long, with no unit or epoch set by this class, so every reader and
        /// writer must agree on one.
        /// </summary>
        public long Timestamp
        {
            get;
            set;
        }

        public BM3Infrastructure.Enums.TDCallStatus Status
        {
            get;
            set;
        }
    }
}
