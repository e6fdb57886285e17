/*
 * Applies queued events to a SQLite database through Entity Framework Core: deleting and saving
 * board results, marking a table connected or disconnected, and attaching players to seats. Each
 * handler opens its own context, turns the section letters into a section id where it needs one,
 * and reports the outcome as a CommunicationResult. Exceptions are logged and returned as
 * ErrorWhileSaving instead of being thrown. Both player events go through HandleSetPlayerCore,
 * which gets a resolver from its caller to find or create the player, records that player as
 * known, builds the seat's participations and then bulk writes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BM3Infrastructure.Enums;
using BellaLin.Quavovio.EfSqLiteDataProvider.Context;
using BellaLin.Quavovio.EfSqLiteDataProvider.Entities;
using BellaLin.Quavovio3.Infrastructure.Interfaces;
using BellaLin.Quavovio3.Infrastructure.Models.EventQueue;
using BellaLin.Framework.Net5.Extensions;
using EFCore.BulkExtensions;
using Microsoft.EntityFrameworkCore;
using BoardResultModel = BellaLin.Quavovio3.Infrastructure.Models.BoardResultModel;


namespace BellaLin.Quavovio.EfSqLiteDataProvider;

public partial class EntityFrameworkSqLiteBwsDataProvider : IBwsReader, IBwsWriter, ITableManagement, IManageLocalEvents, IEventManagement
{
	/// <summary>
	/// Calculates the top from the highest number of results for a single board and scoring side.
	/// 
	/// It ignores the soft deleted results.
	/// </summary>
	protected int CalculateHighestTop(BcsSqLiteDataContext context, List<int> sectionIds)
	{
		// The filter, grouping and count all run inside the query, so only one count per board and
		// scoring side comes back.
		var grouping = context.BoardResults
			.Where(boardResult => sectionIds.Contains(boardResult.SectionId) && boardResult.IsDeleted == false)
			.GroupBy(boardResult => new {boardResult.BoardNumber, boardResult.ScoringSide})
			.Select(groupedBoards => groupedBoards.Count());

		// The cast to int? makes Max return null on an empty sequence; without it Max on no groups
		// would throw.
		var highestTotalNumberOfTablesForNS = grouping.Max(count => (int?)count) ?? 1;
		// Each group counts the results for one board from one scoring side. Four results give a
		// top of (2 * 4) - 2 = 6, because each result scores 2 points for every other result
		// beaten. If every result is soft deleted or no section matches, the sequence is empty
		// and counts as one result, which gives a top of 0.
		return (2 * highestTotalNumberOfTablesForNS) - 2;
	}

	protected CommunicationResult HandleDeleteBoardResultEventqueueItem(DeleteBoardResultEventQueueItem boardEventQueueItem)
	{
		const string prefix = nameof(HandleDeleteBoardResultEventqueueItem);
		var logtext = $"{prefix}({boardEventQueueItem})";
		DebugLogger.Debug(logtext);

		try
		{
			using var context = new BcsSqLiteDataContext();
			// A section id of 0 means the letters matched no section in this context.
			var sectionId = GetSectionIdForLetter(context, boardEventQueueItem.SectionLetters);
			if (sectionId == 0) return CommunicationResult.SectionLettersNotFound;

			// The filter has no IsDeleted check, so soft deleted rows that match are removed as
			// well.
			var boardResult = context.BoardResults.Where(br => br.SectionId == sectionId && br.TableNumber == boardEventQueueItem.TableNumber && br.RoundNumber == boardEventQueueItem.RoundNumber && br.BoardNumber == boardEventQueueItem.BoardNumber);
			// ExecuteDelete sends a single DELETE straight to the database without the change
			// tracker, so no SaveChanges is needed. The row count it returns is ignored, so the
			// handler reports DataAdded even when nothing matched.
			boardResult.ExecuteDelete();

			return CommunicationResult.DataAdded;
		} 
		catch (Exception ex)
		{
			CompositeErrorLogger.Error(ex);
			return CommunicationResult.ErrorWhileSaving;
		}
	}
	
	protected CommunicationResult HandleConnectEventqueueItem(ConnectEventQueueItem item)
	{
		try
		{
			// Only ResultCode.DataSaved maps to DataAdded; every other result code from
			// SetPropertyOnQuavovio becomes ErrorWhileSaving.
			var resultCode = SetPropertyOnQuavovio(item.SectionLetters, item.TableNumber, bm => { bm.ConnectionState = true; });
			return resultCode.Result == ResultCode.DataSaved ? CommunicationResult.DataAdded : CommunicationResult.ErrorWhileSaving;
		}
		catch (Exception ex)
		{
			CompositeErrorLogger.Error(ex);
			return CommunicationResult.ErrorWhileSaving;
		}
	}
	
	protected CommunicationResult HandleDisonnectEventqueueItem(DisconnectEventQueueItem item)
	{
		try
		{
			// Mirrors the connect handler with ConnectionState false and the same result mapping.
			var resultCode = SetPropertyOnQuavovio(item.SectionLetters, item.TableNumber, bm => { bm.ConnectionState = false; });
			return resultCode.Result == ResultCode.DataSaved ? CommunicationResult.DataAdded : CommunicationResult.ErrorWhileSaving;
		}
		catch (Exception ex)
		{
			CompositeErrorLogger.Error(ex);
			return CommunicationResult.ErrorWhileSaving;
		}
	}		
	
	protected CommunicationResult HandleSaveBoardResultEventqueueItem(SaveBoardResultEventQueueItem boardEventQueueItem)
	{
		const string prefix = nameof(HandleSaveBoardResultEventqueueItem);
		var logtext = $"{prefix}({boardEventQueueItem})";
		DebugLogger.Debug(logtext);

		try
		{
			// The timer starts inside the try, so the finally block stops it on every path,
			// including the early SectionLettersNotFound return.
			_performanceLogger.Start();
			using var context = new BcsSqLiteDataContext();
			var sectionId = GetSectionIdForLetter(context, boardEventQueueItem.SectionLetters);
			if (sectionId == 0) return CommunicationResult.SectionLettersNotFound;

			var boardResult = new BoardResultModel(boardEventQueueItem);
			// A second, inverted model is derived from the opponent's side so that both scoring
			// sides get a row.
			var invertedClone = boardResult.GetInvertedClone(boardResult.Opponent, true, false);
			var result = new BoardResult(boardResult, sectionId);
			var otherResult = new BoardResult(invertedClone, sectionId);

			// Both rows go to StoreBoardResults in one call. A false return gives DataNotSaved,
			// which callers can tell apart from the ErrorWhileSaving of an exception.
			return StoreBoardResults(context, new[] { result, otherResult }) ? CommunicationResult.DataAdded : CommunicationResult.DataNotSaved;
		}
		catch (Exception ex)
		{
			CompositeErrorLogger.Error(ex);
			return CommunicationResult.ErrorWhileSaving;
		}
		finally
		{
			_performanceLogger.Stop(nameof(HandleSaveBoardResultEventqueueItem), null, nameof(EntityFrameworkSqLiteBwsDataProvider));
		}
	}

	protected (CommunicationResult, List<Participation> ) HandleSetPlayerDataEventQueueItem(SetPlayerDataEventQueueItem eventQueueItem)
	{
		const string functionname = nameof(HandleSetPlayerDataEventQueueItem);
		return HandleSetPlayerCore($"SqLite.{functionname}({eventQueueItem})",
			eventQueueItem,
			(context, playerNumber) => ResolvePlayerForSetPlayerData(context, eventQueueItem, playerNumber));
	}

	/// <summary>
	/// Returns the session's player for this number, updating its name when needed, or creates and
	/// saves a new one.
	/// </summary>
	private BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Player? ResolvePlayerForSetPlayerData(
		BcsSqLiteDataContext context,
		SetPlayerDataEventQueueItem eventQueueItem,
		string playerNumber)
	{
		var player = GetPlayerIfExists(context, eventQueueItem.SessionGuid, playerNumber);
		if (player != null)
		{
			var firstName = eventQueueItem.FirstName ?? string.Empty;
			var lastName = eventQueueItem.LastName ?? string.Empty;
			// An incoming name that is entirely blank never overwrites the stored one. SaveChanges
			// runs only when first or last name actually differs.
			if (!(firstName + lastName).IsNullOrWhiteSpace())
				if (player.FirstName != firstName || player.LastName != lastName)
				{
					player.FirstName = firstName;
					player.LastName = lastName;
					context.SaveChanges();
				}

			return player;
		}

		player = new BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Player(eventQueueItem)
		{
			SessionGuid = eventQueueItem.SessionGuid
		};
		// A new player whose name came in blank takes its name and country code from the known
		// player with the same number, if one exists.
		if ((player.FirstName + player.LastName).IsNullOrWhiteSpace())
		{
			var known = GetKnownPlayer(context, playerNumber);
			if (known != null)
			{
				player.FirstName = known.FirstName ?? string.Empty;
				player.LastName = known.LastName ?? string.Empty;
				player.CountryCode = known.CountryCode ?? string.Empty;
			}
		}

		context.Players.Add(player);
		context.SaveChanges();
		return player;
	}

	protected (CommunicationResult, List<Participation> ) HandleSetPlayerNumberEventQueueItem(SetPlayerNumberEventQueueItem eventQueueItem)
	{
		const string functionname = nameof(HandleSetPlayerNumberEventQueueItem);
		return HandleSetPlayerCore($"SqLite.{functionname}({eventQueueItem})",
			eventQueueItem,
			(ctx, playerNumber) =>
			{
				// Lookup order: the player already in this session, then a known player copied
				// into the session, then the external source if it is enabled, and otherwise null.
				var existingPlayer = GetPlayerIfExists(ctx, eventQueueItem.SessionGuid, playerNumber);
				if (existingPlayer != null) return existingPlayer;

				var knownPlayer = GetKnownPlayer(ctx, playerNumber);
				if (knownPlayer != null)
				{
					existingPlayer = new BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Player(knownPlayer)
					{
						SessionGuid = eventQueueItem.SessionGuid,
					};
					ctx.Players.Add(existingPlayer);
					ctx.SaveChanges();
					return existingPlayer;
				}

				// The external source is consulted only when the delegate returns true at the
				// moment of the call.
				if (_useExternalPlayerData.Invoke())
				{
					var playerm = _externalPlayerDataCommunicator.GetPlayer(playerNumber.ToInteger());
					if (playerm != null)
					{
						var player = new BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Player(playerm)
						{
							SessionGuid = eventQueueItem.SessionGuid
						};
						ctx.Players.Add(player);
						ctx.SaveChanges();
						return player;
					}
				}

				// Returning null makes the core handler stop before any participation is built.
				CompositeErrorLogger.Warn($"Playernumber '{eventQueueItem.SessionGuid}-{eventQueueItem.PlayerNumber}' is unknown in the database.");
				return null;
			});
	}

	/// <summary>
	/// Each call gets a fresh context and a fresh SetPlayerQueryCache, so nothing cached is shared
	/// between events.
	/// </summary>
	protected (CommunicationResult, List<Participation> ) HandleSetPlayerCore(
		string loggingText,
		BellaLin.Quavovio3.Infrastructure.Models.EventQueue.SetPlayerDataBaseEventQueueItem eventQueueItem,
		Func<BcsSqLiteDataContext, string, BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Player?> resolvePlayer)
	{
		try
		{
			using var context = new BcsSqLiteDataContext();
			var cache = new SetPlayerQueryCache();
			var (result, participations) = HandleSetPlayerCore(
				context,
				cache,
				loggingText,
				eventQueueItem,
				resolvePlayer);
			// Any result other than DataAdded is passed straight back and nothing is bulk written.
			if (result != CommunicationResult.DataAdded) return (result, participations);

			// Only the success flag of TryBulkInsertOrUpdate is used. On failure an empty list is
			// returned, so callers never see participations that were not stored.
			return TryBulkInsertOrUpdate(context, participations).Item1
				? (CommunicationResult.DataAdded, participations)
				: (CommunicationResult.DataNotSaved, new List<BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Participation>());
		}
		catch (Exception ex)
		{
			CompositeErrorLogger.Error(ex);
			return (CommunicationResult.ErrorWhileSaving, new List<BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Participation>());
		}
	}

	private (CommunicationResult, List<BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Participation> ) HandleSetPlayerCore(
		BcsSqLiteDataContext context,
		SetPlayerQueryCache cache,
		string loggingText,
		BellaLin.Quavovio3.Infrastructure.Models.EventQueue.SetPlayerDataBaseEventQueueItem eventQueueItem,
		Func<BcsSqLiteDataContext, string, BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Player?> resolvePlayer)
	{
		DebugLogger.Debug(loggingText);
		NameLogger.Debug(loggingText);

		var sectionLetter = eventQueueItem.SectionLetters;
		var playerNumber = eventQueueItem.PlayerNumber;
		var participations = new List<BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Participation>();

		try
		{
			// ??= loads the section properties only the first time the cache is used.
			cache.SectionProperties ??= GetSectionPropertiessForSessions(context, _currentEventGuid);
			// SingleOrDefault throws when two entries share the same letters, and the catch below
			// turns that into ErrorWhileSaving.
			var map = cache.SectionProperties.SingleOrDefault(map => map.SectionLetters == sectionLetter);
			if (map.SectionId == 0) return (CommunicationResult.SectionLettersNotFound, participations);

			var sectionId = map.SectionId;
			var winnersType = map.WinnersType;

			var player = resolvePlayer(context, playerNumber);
			// A player that could not be resolved is reported as SectionLettersNotFound and leaves
			// the participation list empty.
			if (player == null) return (CommunicationResult.SectionLettersNotFound, participations);

			// UpsertKnownPlayer runs before the participations are built, with the same context.
			UpsertKnownPlayer(context, player);

			// The result of BuildParticipationsForSeat is returned unchanged. The caller then
			// writes the list only when the result is DataAdded.
			return BuildParticipationsForSeat(context, cache, sectionId, winnersType, eventQueueItem);
		}
		catch (Exception ex)
		{
			CompositeErrorLogger.Error(ex);
			return (CommunicationResult.ErrorWhileSaving, new List<BellaLin.Quavovio.EfSqLiteDataProvider.Entities.Participation>());
		}
	}
}
