/*
 * Handles queued device events, table log-off, director (TD) calls, cloud-upload marks and
 * hybrid-play section registration against a SQLite database through Entity Framework Core.
 * Members that touch data create their own short-lived BcsSqLiteDataContext and scope their work
 * either to the event in _currentEventGuid or to a section id resolved from section letters. An
 * unknown section resolves to id 0, which callers check before changing any row. Most data members
 * catch exceptions, log them through CompositeErrorLogger and return Failed, false or an empty
 * list instead of throwing. Several interface members do no work and simply report Success or
 * NotImplemented.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Threading.Tasks;
using BM3Infrastructure.Enums;
using BellaLin.Quavovio.EfSqLiteDataProvider.Context;
using BellaLin.Quavovio.EfSqLiteDataProvider.Entities;
using BellaLin.Quavovio3.Infrastructure.Interfaces;
using BellaLin.Quavovio3.Infrastructure.Models.EventQueue;
using BellaLin.Quavovio3.Infrastructure.Models;
using BellaLin.Quavovio3.Infrastructure;
using BellaLin.Framework.Net5.Extensions;
using BellaLin.Framework.Net5.Interfaces;
using BellaLin.Framework.Net5.Logging;
using Microsoft.EntityFrameworkCore;

namespace BellaLin.Quavovio.EfSqLiteDataProvider
{
	public partial class EntityFrameworkSqLiteBwsDataProvider : IBwsReader, IBwsWriter, ITableManagement, IManageLocalEvents, IEventManagement
	{
		#region IBwsWriter interface

		/// <summary>
		/// Dispatches on the item's Type tag, and the pattern match also requires the runtime class
		/// to match that tag: a ConnectType item that is not a ConnectEventQueueItem yields Failed
		/// without calling any handler.
		/// </summary>
		CommunicationResult IBwsWriter.HandleEventQueueItem(EventQueueItem item, bool signalUpdate)
		{
			switch (item.Type)
			{
				case EventQueueItemType.ConnectType:
					return item is ConnectEventQueueItem connectItem ? HandleConnectEventqueueItem(connectItem) : CommunicationResult.Failed;
				case EventQueueItemType.DisconnectType:
					return item is DisconnectEventQueueItem disconnectItem ? HandleDisonnectEventqueueItem(disconnectItem) : CommunicationResult.Failed;
				case EventQueueItemType.SaveBoardResultType:
					return item is SaveBoardResultEventQueueItem saveBoardResultItem ? HandleSaveBoardResultEventqueueItem(saveBoardResultItem) : CommunicationResult.Failed;
				case EventQueueItemType.DeleteBoardResultType:
					return item is DeleteBoardResultEventQueueItem deleteBoardResultItem ? HandleDeleteBoardResultEventqueueItem(deleteBoardResultItem) : CommunicationResult.Failed;
				case EventQueueItemType.SetPlayerData:
					// The player-data and player-number handlers return a tuple, and only its
					// first element, the communication result, is passed back to the queue.
					return item is SetPlayerDataEventQueueItem setPlayerDataItem ? HandleSetPlayerDataEventQueueItem(setPlayerDataItem).Item1 : CommunicationResult.Failed;
				case EventQueueItemType.SetPlayerNumberType:
					return item is SetPlayerNumberEventQueueItem setPlayerNumberItem ? HandleSetPlayerNumberEventQueueItem(setPlayerNumberItem).Item1 : CommunicationResult.Failed;
				case EventQueueItemType.SwapPlayers:
					return item is SwapPlayersEventQueueItem swapPlayersItem ? HandleSwapPlayersEventQueueItem(swapPlayersItem) : CommunicationResult.Failed;
				case EventQueueItemType.SetHandRecordBoard:
					return item is SetHandRecordBoardEventQueueItem setHandRecordBoardItem ? HandleSetHandrecordEventqueueItem(setHandRecordBoardItem) : CommunicationResult.Failed;
				case EventQueueItemType.DeleteHandRecordBoard:
					return item is DeleteHandRecordBoardEventQueueItem deleteHandrecordItem ? HandleDeleteHandrecordEventqueueItem(deleteHandrecordItem) : CommunicationResult.Failed;
				case EventQueueItemType.CallTDType:
					return item is CallTDEventQueueItem tdCallItem ? HandleTDCallEventqueueItem(tdCallItem) : CommunicationResult.Failed;
				// Any type not listed here is reported as Success without touching the database.
				default:
					return CommunicationResult.Success;
			}

		}


		/// <summary>
		/// Both InitializeDatabase implementations are empty, so calling either one has no effect.
		/// </summary>
		void IBwsReader.InitializeDatabase(string fullDbPath, bool force) { }
		void IBwsWriter.InitializeDatabase(string fullDbPath, bool force) { }

		bool IBwsReader.IsCloseRequested()
		{
			using BcsSqLiteDataContext context = new();
			// A missing setting row for the current event and a null ShutDownNow flag both end up
			// as false through ToBoolean(false).
			EventSetting? setting = context.EventSettings.FirstOrDefault(setting => setting.EventGuid == _currentEventGuid);
			return (setting?.ShutDownNow).ToBoolean(false);
		}

		async Task<bool> IEventManagement.DeleteEvent(string eventGuid, string fullPath)
		{
			try
			{
				using BcsSqLiteDataContext context = new();
				// Removes all sessions of the given event and saves them first, so that the orphan
				// check below sees the participations removed with them.
				context.Sessions.RemoveRange(context.Sessions.Where(ses => ses.EventGuid == eventGuid));
				int eventsToSave = await context.SaveChangesAsync();
				DebugLogger.Debug($"{eventsToSave} sessions deleted for {nameof(eventGuid)} '{eventGuid}'");
				if (eventsToSave > 0)
				{
					// delete left over players
					context.Players.RemoveRange(context.Players.Where(player => !player.Participations.Any()));
					int playersToSave = await context.SaveChangesAsync();
					DebugLogger.Debug($"{playersToSave} players deleted for {nameof(eventGuid)} '{eventGuid}'");
				}
				return true;
			}
			catch (Exception ex)
			{
				CompositeErrorLogger.Error(ex);
				return false;
			}
		}



		async Task<ResultCode> ITableManagement.LogOffTablesAsync(string sectionLetters, IEnumerable<int> tableNumbers)
		{
			try
			{
				// Awaiting a completed task only satisfies the async signature; the database work
				// below runs synchronously.
				await Task.CompletedTask;
				using BcsSqLiteDataContext context = new();
				int sectionId = GetSectionIdForLetter(context, sectionLetters);
				// An unknown section letter changes nothing and reports UnknownItemRequested.
				if (sectionId == 0) return ResultCode.UnknownItemRequested;
				// Only the Quavovios of the given tables are set to disconnected.
				tableNumbers.SelectMany(tableNumber => GetQuavovios(context, sectionId, tableNumber)).ToList().ForEach(bm => bm.ConnectionState = false);
				// A single SaveChanges writes the disconnected state of all requested tables
				// together.
				context.SaveChanges();
				return ResultCode.Success;
			}
			catch (Exception ex)
			{
				CompositeErrorLogger.Error(ex);
				return ResultCode.Failed;
			}
		}

		bool IBwsWriter.MarkSessionForCloudUpload(string sessionGuid)
		{
			try
			{
				_performanceLogger.Start();
				using BcsSqLiteDataContext context = new();
				// Pairs of (sessionId, sessionGuid) for the current event; a null or empty
				// sessionGuid selects every session in this list.
				List<(int, string)> map = GetSessionIdMapping(context, _currentEventGuid);
				// if no extra sessionGuids specified: get all sessionId's of this event
				List<int> sessionIds = [];
				if(sessionGuid.IsNullOrEmpty())
				{
					sessionIds.AddRange(map.Select(map => map.Item1));
				}
				else
				{
					// there is a sessionGuid: get it's sessionId from the key/value pair list named map
					int sessionId = map.FirstOrDefault(map => map.Item2 == sessionGuid).Item1;
					// FirstOrDefault on a list of value tuples returns (0, null) when no guid
					// matches, so an id of 0 is treated as "no such session".
					if(sessionId == 0)
					{
						// that sessionId has not been found: there is no such session.
						// we'll not bother the Host about that sessionGuid, so we return success!
						return true;
					}
					sessionIds.Add(sessionId);
				}
				bool? markedAtLeast1Upload = null; // we need to mark a session at least once so that the BridgeCloudProvide will try to receive from the cloud!
				foreach (int sessionId in sessionIds)
				{
					 // markedAtLeast1Upload starts as null, so ToBoolean(true) lets the first call
					 // through; afterwards marking continues only while the previous call returned
					 // true. Example: for sessions 4, 5 and 6, if marking 5 returns false, session
					 // 6 is skipped and the method returns false. An event without sessions leaves
					 // it null and yields false.
					 if(markedAtLeast1Upload.ToBoolean(true))
					{
						markedAtLeast1Upload = MarkSessionForCloudUplaod(context, sessionId, true);
					}
				}
				// at least set to false
				return markedAtLeast1Upload.ToBoolean(false);
			}
			catch (Exception ex)
			{
				CompositeErrorLogger.Error(ex);
				return false;
			}
			finally
			{
				// Runs on every exit path, including the early return for an unknown session and
				// the catch.
				_performanceLogger.Stop(nameof(EntityFrameworkSqLiteBwsDataProvider));
			}
		}

		bool IBwsWriter.MarkSectionsForHybridPlay(IEnumerable<(string eventGuid, string letter, int roundDuration)> registrations)
		{
			try
			{
				using BcsSqLiteDataContext context = new();
				List<Section> sectionsInEvent = GetSections(context, _currentEventGuid);
				// we start off with all sections unregistered, then register all sections passed in.
				// this means that if no registration is passed in, no section is registered for hybrid play eventy
				// This way, this method can be used to insert one registration in one section, or to reset all sections with one single method
				foreach (Section section in sectionsInEvent) ClearHybridPlayRegistration(section);
				bool success = true;
				foreach (var registration in registrations)
				{
					// SingleOrDefault throws if two sections share the same letters; the catch
					// then returns false and nothing is saved.
					Section? section = sectionsInEvent.SingleOrDefault(s => s.Letters == registration.letter);
					if (section == null)
					{
						CompositeErrorLogger.Warn($"Section '{registration.letter}' could not be linked to online event " +
							$"'{registration.eventGuid}': the section is not in the database.");
						// A missing section only clears the overall result. Example: registrations
						// for A and Z where only A exists register A, save it, and return false.
						success = false;
					}
					else
					{
						section.OnlineSessionGuid = registration.eventGuid;
						section.RoundDuration = registration.roundDuration;
					}
				}
				// The clearing of all sections and the new registrations are saved in one call.
				context.SaveChanges();
				return success;
			}
			catch (Exception ex)
			{
				CompositeErrorLogger.Error(ex);
				return false;
			}
		}


		async Task<List<TwinnedBoardResult>> IBwsWriter.ResetProcessedBoardsAsync(string sectionLetters, IEnumerable<int> tableNumbers)
		{
			// This method has no catch, so query errors reach the caller; the finally block still
			// disposes the context.
			BcsSqLiteDataContext context = new();
			try
			{
				int sectionId = GetSectionIdForLetter(context, sectionLetters);
				// An unknown section yields an empty list rather than an error.
				if (sectionId == 0) return [];
				// The boards of the section and tables are loaded, converted to models labelled
				// with the given section letters, and then paired by CreateTwinnedResults.
				List<BoardResultModel> boardResults = (await context.BoardResults.Where(br => br.SectionId == sectionId && tableNumbers.Contains(br.TableNumber)).ToListAsync())
					.Select(br => BM3EntityToModelConverter.ConvertBoardResult(br, sectionLetters)).ToList();
				return CreateTwinnedResults(boardResults);
			}
			finally
			{
				context?.Dispose();
			}
		}

		#endregion

		#region IManageLocalEvents interface

		async Task<bool> IManageLocalEvents.RegisterLocalSectionForHybridPlay(string sectionLetter, string onlineEventGuid, int roundDuration)
		{
			await Task.CompletedTask;
			// we can call the bowe interface here because that one is executed on the one and only MemoryCache.BwsWriter a the MemoryCache.BwsWriter wraps this EfSqLiteProvider
			return ((IBwsWriter)this).MarkSectionsForHybridPlay([(onlineEventGuid, sectionLetter, roundDuration)]);
		}


		#endregion



		#region NotSupported IBwsWriter interface that need to stay in the interface

		CommunicationResult IBwsWriter.ResetBoardResultUpdateRequests()
		{
			// Reports Success without changing any data.
			return CommunicationResult.Success;
		}
		async Task<ResultCode> ITableManagement.ResetQuavovioConnectionMode(string sectionLetters, int tableNumber)
		{
			// The Quavovio is reset to Hybrid mode, which undoes SetQuavovioToOffline.
			return await SetPropertyOnQuavovio(sectionLetters, tableNumber, bm => bm.ConnectionMode = Quavovio3.Infrastructure.Models.QuavovioModel.ConnectionMode.Hybrid);
		}
		async Task<ResultCode> ITableManagement.ResetQuavoviosAsync(string section, IEnumerable<int> tableNumbers)
		{
			await Task.CompletedTask;
			// Reports NotImplemented without touching any device.
			return ResultCode.NotImplemented;
		}
		CommunicationResult IBwsWriter.ResetHandrecordRequest(string sectionLetters, int? tableNumber)
		{
			// Reports Success without changing any data.
			return CommunicationResult.Success;
		}
		void IBwsWriter.ResetPlayerDomainUpdateRequests(List<PlayerModel> players) { }
		async Task<ResultCode> ITableManagement.ResetSettingsOnQuavoviosAsync(string section, IEnumerable<int> tableNumbers)
		{
			await Task.CompletedTask;
			// Reports NotImplemented without touching any device.
			return ResultCode.NotImplemented;
		}
		async Task<ResultCode> ITableManagement.ResetTDCallAsync(string sectionLetters, int tableNumber)
		{
			try
			{
				await Task.CompletedTask;
				using BcsSqLiteDataContext context = new();
				int sectionId = GetSectionIdForLetter(context, sectionLetters);
				if (sectionId == 0) return ResultCode.UnknownItemRequested;
				List<TDCall> calls = GetTDCalls(context, sectionId, tableNumber);
				// The calls are kept as rows and only their status changes to DeletedByTD, for
				// every call that GetTDCalls returns for this section and table.
				foreach (TDCall call in calls) call.Status = TDCallStatus.DeletedByTD;
				context.SaveChanges();
				return ResultCode.Success;
			}
			catch (Exception ex)
			{
				CompositeErrorLogger.Error(ex);
				return ResultCode.Failed;
			}
		}
		async Task<ResultCode> ITableManagement.InsertOrUpdateTDCallAsync(TDCallModel call)
		{
			if (call is null) return ResultCode.UnknownItemRequested;
			try
			{
				await Task.CompletedTask;
				using BcsSqLiteDataContext context = new();
				int sectionId = GetSectionIdForLetter(context, call.SectionLetterId);
				if (sectionId == 0) return ResultCode.UnknownItemRequested;
				// An Id of 0 means a new call: it is inserted and saved at once, so the
				// database-generated Id can be written back into the model and a later call for
				// the same model takes the update path.
				if (call.Id == 0)
				{
					TDCall tdCall = ModelToEntityConverter.ConvertTDCall(call, sectionId);
					context.TdCalls.Add(tdCall);
					context.SaveChanges();
					call.Id = tdCall.Id;
				}
				else
				{
					// The update path copies only status, round, direction and timestamp; the
					// section of an existing row stays as it was, and ModifyDate uses local time.
					TDCall? entity = context.TdCalls.SingleOrDefault(c => c.Id == call.Id);
					if (entity == null) return ResultCode.UnknownItemRequested;
					entity.Status = call.Status;
					entity.RoundNumber = call.RoundId;
					entity.Direction = call.Direction;
					entity.Timestamp = call.Timestamp;
					entity.ModifyDate = DateTime.Now;
					context.SaveChanges();
				}
				return ResultCode.Success;
			}
			catch (Exception ex)
			{
				CompositeErrorLogger.Error(ex);
				return ResultCode.Failed;
			}
		}
		List<TDCallModel> IBwsReader.GetTDCallsFromId(int fromId)
		{
			try
			{
				using BcsSqLiteDataContext context = new();
				Dictionary<int, string> sectionLettersById = GetSectionIdToLettersMappingForScoringGroups(context, _currentEventGuid);
				// fromId is exclusive and results come back in ascending Id order. Example: fromId
				// 10 returns calls 11, 12 and so on. All later calls are loaded first, and calls
				// whose section is missing from the current event's mapping are dropped in memory.
				return context.TdCalls
					.Where(c => c.Id > fromId)
					.OrderBy(c => c.Id)
					.ToList()
					.Where(c => sectionLettersById.ContainsKey(c.SectionId))
					.Select(c => BM3EntityToModelConverter.ConvertTDCall(c, sectionLettersById[c.SectionId]))
					.ToList();
			}
			catch (Exception ex)
			{
				CompositeErrorLogger.Error(ex);
				return [];
			}
		}
		CommunicationResult IBwsWriter.ResetUpdateRequests(IEnumerable<UpdateRequest> updateRequests, string sectionLetters, int? tableNumber)
		{
			return CommunicationResult.Success;
		}
		async Task<ResultCode> ITableManagement.SetQuavovioToOffline(string sectionLetters, int tableNumber)
		{
			return await SetPropertyOnQuavovio(sectionLetters, tableNumber, bm => bm.ConnectionMode = QuavovioModel.ConnectionMode.Offline);
		}
		bool IBwsWriter.UnmarkSessionForCloudUpload(string sessionGuid)
		{

			DebugLogger.Debug($"UnmarkSessionForCloudUpload('{sessionGuid}')");
			try
			{
				_performanceLogger.Start();
				using BcsSqLiteDataContext context = new();
				// As with marking, an unmatched guid gives id 0.
				int sessionId = GetSessionIdMapping(context, _currentEventGuid).FirstOrDefault(map => map.Item2 == sessionGuid).Item1;
				// If it's >0, that session not only exists, but also has a GuidStatus in the database. If something changes, it will nog actually
				// be uploaded/synchronized to the hosting device
				if (sessionId == 0) return true;
				// Passes false to the same helper that marking uses, so that helper sets or clears
				// the mark depending on this flag.
				return MarkSessionForCloudUplaod(context, sessionId, false);
			}
			catch (Exception ex)
			{
				CompositeErrorLogger.Error(ex);
				return false;
			}
			finally
			{
				_performanceLogger.Stop(nameof(EntityFrameworkSqLiteBwsDataProvider));
			}
		}
		bool IBwsWriter.UnmarkEventForHybridPlay()
		{
			DebugLogger.Debug($"UnmarkEventForHybridPlay()");
			try
			{
				using BcsSqLiteDataContext context = new();
				foreach (Section section in GetSections(context, _currentEventGuid))
				{
					// This has the same effect as MarkSectionsForHybridPlay with no registrations:
					// every section of the current event loses its hybrid-play registration.
					ClearHybridPlayRegistration(section);
				}
				context.SaveChanges();
				return true;
			}
			catch (Exception ex)
			{
				CompositeErrorLogger.Error(ex);
				return false;
			}
		}
		#endregion
	}
}
