using BellaLin.Quavovio3.Infrastructure.Interfaces;
using BellaLin.Quavovio3.Infrastructure.Models;
using BellaLin.Quavovio.DataConnectorClasses.SharedDTO;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Entities
{
    /// <summary>
    /// A table in a section, with its rounds and the devices placed at it.
    /// </summary>
    public class BridgeTable : EntityBase
    {
        /// <summary>
        /// Maps an UpdateRequest to the matching update tablenumber.
        /// </summary>
        /// <param name="updateRequest"></param>
        /// <returns></returns>
        public static int ToTableUpdateFromdRound(UpdateRequest updateRequest)
        {
            // All and Default map to -1. Each of the other requests has its own number from 996 to
            // 999. Any request not listed throws.
            return updateRequest switch
            {
                UpdateRequest.All => -1,
                UpdateRequest.Default => -1,
                UpdateRequest.SectionCombinations => 999,
                UpdateRequest.FmUpdateWinmats => 998,
                UpdateRequest.TsUpdateWinmats => 997,
                UpdateRequest.NoUpdateProcessWinMatsResults => 996,
                _ => throw new ArgumentOutOfRangeException(nameof(updateRequest))
            };
        }

        /// <summary>
        /// Constructs a <see cref="BridgeTable"/> instance.
        /// </summary>
        /// <param name="tableDTO"></param>
        /// <param name="sectionId"></param>
        public BridgeTable(TableDTO tableDTO, int sectionId) : this(sectionId, tableDTO.TableNumber)
        {
        }
        /// <summary>
        /// Constructs a <see cref="BridgeTable"/> instance.
        /// </summary>
        /// <param name="sectionId"></param>
        /// <param name="tableNumber"></param>
        public BridgeTable(int sectionId, int tableNumber) : this()
        {
            SectionId = sectionId;
            TableNumber = tableNumber;
        }
        /// <summary>
        /// Constructs a <see cref="BridgeTable"/> instance.
        /// </summary>
        public BridgeTable()
        {
            // Both lists start empty so callers can add to them at once.
            Rounds = new List<Round>();
            Quavovios = new List<Quavovio>();
        }
        /// <summary>
        /// SectionId of the table.
        /// </summary>
        public int SectionId { get; set; }

        /// <summary>
        /// Tablenumber of the table.
        /// </summary>
        public int TableNumber { get; set; }

        /// <summary>
        /// True if the Quavovios at this table must keep alive.
        /// </summary>
        public bool KeepQuavoviosAlive { get; set; }
        
        
        /// <summary>
        /// Rounds played at this table ordered by playing round.
        /// </summary>
        public List<Round> Rounds { get; set; }
        /// <summary>
        /// Quavovios assigned at this table.
        /// </summary>
        public List<Quavovio> Quavovios { get; set; }
        /// <summary>
        /// Returns a string representation of the table.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return $"Section '{SectionId}', table {TableNumber}";
        }
    }
}
