using System;
using System.Collections.Generic;
using BM3Infrastructure.Enums;
using BellaLin.Quavovio.DataConnectorClasses.SharedDTO;
using BellaLin.Quavovio3.Infrastructure.Models;

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Entities
{
    /// <summary>
    /// A scoring device at a table seat. Equality uses section, table and direction.
    /// </summary>
    public class Quavovio: EntityBase, IEquatable<Quavovio>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="table">A table object</param>
        /// <param name="sectionId"></param>
        /// <param name="direction">Initial value of direction</param>
        public Quavovio(TableDTO table, int sectionId, B3I_Direction direction) : this(sectionId, table.TableNumber, direction)
        {
            // Any connection mode other than IpAuto is stored as DHCP.
            ConnectionMode = table.ConnectionMode == Bm3ConnectionModeOption.IpAuto ? QuavovioModel.ConnectionMode.Auto : QuavovioModel.ConnectionMode.DHCP;
            KeepAlive = table.KeepQuavoviosAlive;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sectionId"></param>
        /// <param name="tableNumber">Table number of the Quavovio.</param>
        /// <param name="direction">Initial value of direction</param>
        public Quavovio(int sectionId, int tableNumber, B3I_Direction direction) : this()
        {
            SectionId = sectionId;
            TableNumber = tableNumber;
            Direction = direction;
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        public Quavovio()
        {
            Settings = new List<QuavovioSetting>();
            // These start as empty strings rather than null and stay that way until the device
            // reports them.
            SerialNumber = "";
            MacAddress = "";
            TDCalls = new List<TDCall>();
        }
        /// <summary>
        /// SectionId.
        /// </summary>
        public int SectionId { get; set; }
        /// <summary>
        /// Table number of the Quavovio.
        /// </summary>
        public int TableNumber { get; set; }
        /// <summary>
        /// Direction of the Quavovio.
        /// </summary>
        public B3I_Direction Direction { get; set; }
        /// <summary>
        /// Serial number of the Quavovio.
        /// </summary>
        public string SerialNumber { get; set; }
        /// <summary>
        /// Mac address of the Quavovio.
        /// </summary>
        public string MacAddress { get; set; }

        /// <summary>
        /// Level of battery.
        /// </summary>
        public byte BatteryLevel { get; set; }

        /// <summary>
        /// Quavovio type 
        /// </summary>
        public QuavovioType BmType { get; set; }

        /// <summary>
        /// Connected state of the quavovio: 
        /// true for connected, false for disconnected.
        /// </summary>
        public bool ConnectionState { get; set; }
        /// <summary>
        /// True if the current settings are locked.
        /// </summary>
        public bool LockedState { get; set; }
        /// <summary>
        /// How the table / quavovio is connected to the network. All Quavovios at a table have the same connectionmode.
        /// </summary>
        public QuavovioModel.ConnectionMode ConnectionMode { get; set; }
        /// <summary>
        /// True if the Quavovio must keep alive.
        /// </summary>
        public bool KeepAlive { get; set; }
        /// <summary>
        /// The last callette settings.
        /// </summary>
        public List<QuavovioSetting> Settings { get; set; }

        /// <summary>
        /// Keeps information on the callettes send by te quavovio.
        /// </summary>
        public List<TDCall> TDCalls { get; set; }


        public override int GetHashCode()
        {
            // For example, section 1, table 2 and direction value 3 give 1 + 22 + 51 = 74. Equal
            // instances share these three fields, so they get the same hash.
            return SectionId + TableNumber * 11 + (int) Direction * 17;
        }
        public bool Equals(Quavovio other)
        {
            // The direction is compared as an int, so two instances match exactly when all three
            // values are the same.
            return other != null && (SectionId, TableNumber, (int) Direction).Equals((other.SectionId, other.TableNumber, (int) other.Direction));
        }
    }
}
