// Stands in for outside code: the host's display texts (BellaLin.Quavovio3.Infrastructure.Properties).
namespace BellaLin.Quavovio3.Infrastructure.Properties;

public static class Resources
{
    /// <summary>Format for a section's default name; {0} = the section letters.</summary>
    public static string Section_Name => "Section {0}";
}
