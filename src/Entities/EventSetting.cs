using System;

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Entities
{
    /// <summary>
    /// Settings of the event.
    /// </summary>
    public class EventSetting : EntityBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="eventGuid">Guid of the current session.</param>
        public EventSetting(string eventGuid)
            : this()
        {
            // The guid is stored exactly as given.
            EventGuid = eventGuid;
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        public EventSetting()
        {
            // Starts as an empty string rather than null.
            EventGuid = string.Empty;
        }
        /// <summary>
        /// Guid of the event.
        /// </summary>
        public string EventGuid { get; set; }
        /// <summary>
        /// True when the data base instance must shut down automatically.
        /// </summary>
        public bool AutoShutDown { get; set; }
        public bool ShutDownNow { get; set; }

    }
}
