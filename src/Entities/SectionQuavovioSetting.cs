/*
 * A Setting bound to a section, with the Quavovio type defaulting to BridgeBoard.
 */
namespace BellaLin.Quavovio.EfSqLiteDataProvider.Entities;

public class SectionQuavovioSetting : Setting {
    public SectionQuavovioSetting() { }
    public SectionQuavovioSetting(int sectionId, string key, string value, QuavovioType quavovioType = QuavovioType.BridgeBoard)
        : base(sectionId, key, value, quavovioType) { }

    /// <summary>
    /// Makes a shallow copy. Passing true resets SectionId to 0, so the copy no longer refers to
    /// the original section.
    /// </summary>
    public SectionQuavovioSetting Clone(bool deleteSectionId) {
        var setting = (SectionQuavovioSetting)MemberwiseClone();
        if (deleteSectionId) { setting.SectionId = 0; }
        return setting;
    }
}
