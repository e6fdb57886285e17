/*
 * Pairs a numeric id with section letters and holds data only.
 */
namespace BellaLin.Quavovio.EfSqLiteDataProvider.Entities;

public class SectionMapping {
    public int Id { get; set; }
    public string Letters { get; set; }

    public SectionMapping() { }
}
