/*
 * Ties a key/value Setting to one Quavovio position by adding its table number and direction;
 * section, key, value and device type pass through to the base Setting constructor.
 */
using BM3Infrastructure.Enums;
using BellaLin.Quavovio.EfSqLiteDataProvider.Entities;

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Entities
{
    public class QuavovioSetting : Setting
    {
        /// <summary>
        /// Leaves TableNumber at zero and Direction at its enum default until they are assigned.
        /// </summary>
        public QuavovioSetting() : base()
        {
        }

        public QuavovioSetting(int sectionId, int tableNumber, B3I_Direction direction, QuavovioType quavovioType, string key, string value)
             : base(sectionId, key, value, quavovioType)
        {
            TableNumber = tableNumber;
            Direction = direction;
        }
        /// <summary>
        /// Tablenumber of the Quavovio.
        /// </summary>
        public int TableNumber { get; set; }
        /// <summary>
        /// Direction of the Quavovio.
        /// </summary>
        public B3I_Direction Direction { get; set; }
    }
}
