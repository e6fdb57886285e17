/*
 * Declares an interface for entities keyed by one integer Id, and an enum of table update actions
 * with fixed codes.
 */
namespace BellaLin.Quavovio.EfSqLiteDataProvider.Entities
{
    public interface ISingleIdEntity
    {
        int Id { get; set; }
    }

    public enum TableUpdateAction
    {
        VariableUpdate = -1,

        NoUpdates = 0,

        /// <summary>
        /// Hex 0x0100 is 256, apart from the 990 to 999 codes below.
        /// </summary>
        WaitForAdditions = 0x0100,

        DeleteTable = 999,
        ResetQuavovio = 998,
        UpdateSettingsOnQuavovio = 997,
        HandrecordUpdate = 996,
        SpecialProcedure = 990
    }
}
