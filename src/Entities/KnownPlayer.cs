using BM3Infrastructure.Enums;
using BellaLin.Quavovio.DataConnectorClasses.SharedDTO;
using BellaLin.Quavovio3.Infrastructure.Interfaces;

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Entities
{
    /// <summary>
    /// Implements an entity with the information of a known player.
    /// </summary>
    public class KnownPlayer : EntityBase
    {
        /// <summary>
        /// All strings start empty rather than null.
        /// </summary>
        public KnownPlayer()
        {
            // The player number is stored as a string, so any leading zeros are kept.
            PlayerNumber = string.Empty;
            FirstName = string.Empty;
            LastName = string.Empty;
            CountryCode = string.Empty;
        }
        /// <summary>
        /// The player number of the player.
        /// </summary>
        public string PlayerNumber { get; set; }
        /// <summary>
        /// The first name.
        /// </summary>
        public string FirstName { get; set; }
        /// <summary>
        /// The last name.
        /// </summary>
        public string LastName { get; set; }
        /// <summary>
        /// Country code of the player.
        /// </summary>
        public string CountryCode { get; set; }
        /// <summary>
        /// Source of the data.
        /// </summary>
        public B3I_Source Source { get; set; }
    }
}
