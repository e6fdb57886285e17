/*
 * Represents an event session with its GUID, name, date, visibility flag and sections. Every
 * constructor ends in the parameterless one, which sets empty strings and an empty sections list.
 */
using BellaLin.Quavovio.DataConnectorClasses.SharedDTO;
using BellaLin.Framework.Net5.Extensions;

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Entities;

public class Session : EntityBase, ISingleIdEntity {
    public static readonly DateTime MinEventDate = new DateTime(2000, 6, 21);

    public Session()
        => (Sections, SessionGuid, SessionName, EventGuid) = ([], string.Empty, string.Empty, string.Empty);

    public Session(Guid sessionGuid, string name)
        : this(sessionGuid.ToUpperCaseUndashedString(), name) { }

    public Session(SessionDTO sessionDTO)
        : this(sessionDTO.SessionGuid, sessionDTO.Name, sessionDTO.EventGuid) {
        // Seconds are always zero. An out-of-range year, month, day, hour or minute in the DTO
        // makes the DateTime constructor throw ArgumentOutOfRangeException.
        SessionDateTime = new DateTime(sessionDTO.Year, sessionDTO.Month, sessionDTO.Day, sessionDTO.Hour, sessionDTO.Minute, 0);
        ShowInApp = sessionDTO.ShowInApp;
    }

    public Session(string sessionGuid, string name, string eventGuid = "")
        : this() {
        SessionGuid = sessionGuid;
        SessionName = name;
        // A null or empty event GUID falls back to the session GUID, so a session without an event
        // uses its own GUID as the event GUID.
        EventGuid = eventGuid.IsNullOrEmpty() ? sessionGuid : eventGuid;
    }

    public int Id { get; set; }
    public string SessionGuid { get; set; }
    public string EventGuid { get; set; }
    public string SessionName { get; set; }
    public DateTime SessionDateTime { get; set; }
    public bool ShowInApp { get; set; }
    public DateTime LastOpened { get; set; }
    public List<Section> Sections { get; set; }

    public IEnumerable<int> GetSectionIds()
        => Sections.Select(s => s.Id);
}
