/*
 * Writes scoring-group, suspicion-level and per-section settings changes to the SQLite event
 * database through Entity Framework, as part of a data provider split over several partial class
 * files. Each writer opens its own BcsSqLiteDataContext, resolves section letters to database ids
 * through shared helpers, then either changes tracked entities and calls SaveChanges or bulk
 * upserts new rows. Writers catch every exception, log it and return false or an unsuccessful
 * SaveRecordsResult instead of throwing. Scoring groups and sections are looked up under the
 * _currentEventGuid field, so that event has to be set before these calls. RestoreParticipations
 * rebuilds a section's round participations after its movement has changed.
 */
using System.Diagnostics;
using System.Linq.Expressions;
using BellaLin.Quavovio.EfSqLiteDataProvider.Context;
using BellaLin.Quavovio.EfSqLiteDataProvider.Entities;
using BellaLin.Quavovio.DataConnectorClasses.SharedDTO;
using BellaLin.Framework.Net5.Logging;
using Microsoft.Data.Sqlite;
using BM3Infrastructure.Enums;
using BellaLin.Quavovio3.Infrastructure.Interfaces;
using BellaLin.Quavovio3.Infrastructure.Models;
using BellaLin.Framework.Net5.Extensions;
using BellaLin.Framework.Net5.Interfaces;
using System.Data.Common;
using EFCore.BulkExtensions;

namespace BellaLin.Quavovio.EfSqLiteDataProvider;

public partial class EntityFrameworkSqLiteBwsDataProvider
	: IBwsReader, IBwsWriter, ITableManagement, IManageLocalEvents, IEventManagement
{
	#region Private methods

	/// <summary>
	/// Restores the participations of a section after a movement update.
	/// 
	/// <para>
	/// A section with explicit participations gets its stored round participations replaced by the
	/// participations which accompany the update. Otherwise the round 1 participations are expanded
	/// over the section's movements.
	/// </para>
	/// </summary>
	private bool RestoreParticipations(BcsSqLiteDataContext context, int sectionId, SectionUpdateDTO updatedSectionDto,
								List<(int SectionId, string SectionLetters, int ScoringGroupNumber, WinnersType Winners)> sectionMappings, List<Participation> source)
	{
		//Once the section has explicit participations, the stored participations are only replaced
		//by the complete set that accompanies the update.
		if (context.Sections.Where(s => s.Id == sectionId).Select(s => s.HasExplicitParticipations).FirstOrDefault())
		{
			// A null participation list is treated as empty, so it reaches the refusal below
			// instead of throwing.
			var incoming = updatedSectionDto.Participations ?? [];

			// Refusing an empty set stops the section from losing all its round participations,
			// and false tells the caller that nothing was changed.
			if (!incoming.Any())
			{
				CompositeErrorLogger.Error(
					$"Movement update for section '{updatedSectionDto.Letters}' " +
					$"({updatedSectionDto.SessionGuid}): the section has explicit participations, but the update " +
					$"carries none. The stored participations are left untouched; re-send the complete set.");

				return false;
			}

			// Only ROUND-moment rows of this section are deleted, so participations stored for
			// other moments survive.
			var obsolete = context.Participations
								  .Where(participation => participation.SectionId == sectionId &&
														  participation.Moment == B3I_Moment.ROUND)
								  .ToList();

			context.Participations.RemoveRange(obsolete);
			// The deletion is committed at once so it is in the database before the bulk upsert
			// below, which writes outside the change tracker.
			context.SaveChanges();

			var participations = new List<Participation>();
			var generatedPlayers = new List<Player>();

			foreach (var participationDto in incoming)
			{
				// Round numbers below 1 are raised to 1, so 0 or -2 both become round 1. The
				// Player navigation is cleared so that the participation carries only its player
				// number.
				var participation = new Participation(participationDto, sectionId)
				{
					RoundNumber = Math.Max(1, participationDto.RoundNumber),
					Moment = B3I_Moment.ROUND,
					Player = null
				};

				// The generated number is built from the section letters, table, the already
				// clamped round and the position. The stub player is keyed by the session guid and
				// that number.
				if (participation.PlayerNumber.IsNullOrEmpty())
				{
					//A participation without a player number gets a generated number and a stub player,
					//so that participations and players stay consistent.
					var playerNumber = ParticipationModel.GeneratedNumber(participationDto.SectionLetters,
																		  participation.TableNumber,
																		  participation.RoundNumber,
																		  participation.Position);
					participation.PlayerNumber = playerNumber;

					generatedPlayers.Add(new Player(participation.SessionGuid, playerNumber)
					{
						FirstName = participationDto.FirstName.ToNonNullable(),
						LastName = participationDto.LastName.ToNonNullable(),
						CountryCode = participationDto.CountryCode.ToNonNullable()
					});
				}

				participations.Add(participation);
			}

			if (generatedPlayers.Any())
			{
				// Stub players are upserted before the participations, so every generated number
				// exists as a player by the time the participations refer to it.
				context.BulkInsertOrUpdate(generatedPlayers);
			}

			context.BulkInsertOrUpdate(participations);

			return true;
		}

		//Expand the round 1 participations, read before the rounds were replaced, over the movements of the section.

		var movements = GetMovements(context, sectionId);

		// SingleOrDefault throws when two mappings share the letters. When none match, the default
		// tuple supplies default(WinnersType).
		var extendedSource = ExpandParticipations(sectionMappings.SingleOrDefault(map => map.SectionLetters == updatedSectionDto.Letters).Winners,
												  movements,
												  source);

		// The round 1 source rows are written back together with the expanded rows in one bulk
		// upsert.
		var allParticipations = new List<Participation>();
		allParticipations.AddRange(source);
		allParticipations.AddRange(extendedSource);

		context.BulkInsertOrUpdate(allParticipations);

		return true;
	}

	#endregion

	#region IBwsWriter Members
	
	/// <summary>
	/// Sets the scoring method of the numbered group in the current event and moves the section
	/// into that group, creating the group when it is missing.
	/// </summary>
	bool IBwsWriter.UpdateScoringGroup(string sectionLetters, int scoringGroupId, ScoringTypes scoringType)
	{
		DebugLogger.Debug($"{nameof(IBwsWriter.UpdateScoringGroup)}({nameof(sectionLetters)}: {sectionLetters} {nameof(scoringGroupId)}: {scoringGroupId} {nameof(scoringType)}: {scoringType})");

		try
		{
			using var context = new BcsSqLiteDataContext();

			//Retrieve the scoring group
			var scoringGroup = context.ScoringGroups.Where(sg => sg.EventGuid == _currentEventGuid && sg.ScoringGroupNumber == scoringGroupId).FirstOrDefault();

			var section = GetSections(context, _currentEventGuid, sectionLetters).FirstOrDefault();

			//if there is no scoring group, create it.
			if (scoringGroup == null)
			{
				scoringGroup = new ScoringGroup {ScoringGroupNumber = scoringGroupId, ScoringMethod = scoringType, EventGuid = _currentEventGuid };
				context.ScoringGroups.Add(scoringGroup);
				// The new group is saved before the section is checked, so an unknown section
				// still leaves the created group in the database.
				context.SaveChanges();
			}

			if (section == null)
			{
				CompositeErrorLogger.Warn($"No section '{sectionLetters}' is known in the database.");
				
				return false;
			}

			//Update the settings In the section and scoring group.
			scoringGroup.ScoringMethod = scoringType;
			// Both changes are saved together by the single SaveChanges below.
			section.ScoringGroupNumber = scoringGroupId;

			context.SaveChanges();

			return true;
		}
		catch(Exception exception)
		{
			CompositeErrorLogger.Error(exception);
			return false;
		}
	}

	/// <summary>
	/// Creates or updates a section from the update DTO together with its scoring group. For a new
	/// combi section, it also links the north-south and east-west source sections to it.
	/// </summary>
	bool IBwsWriter.UpdateScoringGroup(SectionUpdateDTO sectionUpdateDTO)
	{
		DebugLogger.Debug($"UpdateScoringGroup('{sectionUpdateDTO.Letters}')");

		try
		{
			using var context = new BcsSqLiteDataContext();

			//Retrieve the scoring group.
			var scoringGroup = context.ScoringGroups.Where(sg => sg.EventGuid == _currentEventGuid && sg.ScoringGroupNumber == sectionUpdateDTO.ScoringGroupNumber).FirstOrDefault();

			// The mapping is read before any new section is added, so it holds only existing
			// sections. It serves both the settings copy and the combi link lookup.
			var allSectionIds = GetSectionLetterToIdMappingForSession(context, sectionUpdateDTO.SessionGuid);

			var section = GetSections(context, _currentEventGuid, sectionUpdateDTO.Letters).FirstOrDefault();

			// The raw number is cast without checking that it is a defined ScoringTypes value.
			var scoringMethod = (ScoringTypes)sectionUpdateDTO.ScoringGroupScoringMethod;

			//If we didn't find a scoring group, create it.
			if (scoringGroup == null)
			{
				scoringGroup = new ScoringGroup { ScoringGroupNumber = sectionUpdateDTO.ScoringGroupNumber, ScoringMethod = scoringMethod, EventGuid = _currentEventGuid };

				// The new group is not saved here. It goes into the database with the section
				// changes in the single SaveChanges below.
				context.ScoringGroups.Add(scoringGroup);
			}

			bool sectionCreationRequired = false;

			//If we didn't find the section, create it.
			if (section == null)
			{
				// Single throws when the session guid is not in the event, which the catch turns
				// into false. The zero check separately rejects a mapping whose Id is 0.
				var sessionId = GetSessionIdMapping(context, _currentEventGuid).Single(map => map.SessionGuid == sectionUpdateDTO.SessionGuid).Id;

				if (sessionId == 0)
				{
					CompositeErrorLogger.Warn($"No session known with guid '{sectionUpdateDTO.SessionGuid}'");

					return false;
				}

				section = Section.CreateGraph(SectionDTO.CreateFromSectionUpdateDTO(sectionUpdateDTO), _currentEventGuid, sessionId);

				// Settings are copied from the section with the alphabetically lowest letters:
				// with A and B present, a new C gets A's settings. Min returns null for an empty
				// mapping, so the first section of a session gets no copied settings.
				var lowestSectionLetter = allSectionIds.Keys.Min();

				if (lowestSectionLetter != null)
				{
					var lowestSectionId = allSectionIds[lowestSectionLetter]; //because the new section doesn't neccesarily have the lowest Id anymore.
					var settings = context.SectionQuavovioSettings.Where(setting => setting.SectionId == lowestSectionId)
																 .ToList()
														         .Select(s => s.Clone(true))
																 .ToList();
					section.Settings = settings;
				}

				context.Sections.Add(section);
				sectionCreationRequired = true;
			}
			else   //If we did find the section, update its data.
			{
				// Besides the scoring group number, an existing section only takes the winners
				// type and the keep-alive flag from the update.
				section.Winners = (WinnersType)sectionUpdateDTO.Winners;
				SetKeepQuavoviosAlive(context, section, sectionUpdateDTO.KeepQuavoviosAlive);
			}

			scoringGroup.ScoringMethod = scoringMethod;
			section.ScoringGroupNumber = sectionUpdateDTO.ScoringGroupNumber;

			// After this save a new section has its database Id, which the combi links below need.
			context.SaveChanges();

			//If this is a combisection, it points to other sections as well 
			//for the North/South and East/West pairs
			if (section.IsCombiSection && sectionCreationRequired)
			{
				// The north-south id is checked first, so at most one warning is logged. If either
				// source section id is null, neither section is linked.
				var northSouthPairSectionId = allSectionIds.SafeGet(sectionUpdateDTO.NorthSouthPairSectionLetters).ToNullable();
				var eastWestPairSectionId = allSectionIds.SafeGet(sectionUpdateDTO.EastWestPairSectionLetters).ToNullable();

				//log a warning if we don't have the section in the database
				if (northSouthPairSectionId == null)
				{
					CompositeErrorLogger.Warn($"No section '{sectionUpdateDTO.NorthSouthPairSectionLetters}' is present in the database to function as the source section for the North South pairs.");
				}
				else if (eastWestPairSectionId == null)
				{
					CompositeErrorLogger.Warn($"No section '{sectionUpdateDTO.EastWestPairSectionLetters}' is present in the database to function as the source section for the East West pairs.");
				}
				else
				{
					var northSouthPairSection = context.Sections.Where(sec => sec.Id == northSouthPairSectionId).First();
					var eastWestPairSection = context.Sections.Where(sec => sec.Id == eastWestPairSectionId).First();

					//Update the these sections to point to the section
					northSouthPairSection.NorthSouthPairsCombiSectionId = section.Id;
					eastWestPairSection.EastWestPairsCombiSectionId = section.Id;
				}
				// Saves the two combi links. When a warning was logged, nothing is pending.
				context.SaveChanges();
			}


			return true;
		}
		catch (Exception exception)
		{
			CompositeErrorLogger.Error(exception);
			return false;
		}
	}

	/// <summary>
	/// Sets the suspicion level on existing board results matched by section, table, round, board
	/// and scoring side. Models with no match are skipped, so the reported count covers only the
	/// matched results.
	/// </summary>
	SaveRecordsResult IBwsWriter.UpdateSuspiciousContracts(IEnumerable<BoardResultModel> boardResultModels)
	{
		DebugLogger.Debug("UpdateSuspiciousContracts()");
		try
		{
			_performanceLogger.Start();
			using (var context = new BcsSqLiteDataContext())
			{
				var mapping = GetSectionLetterToIdMappingForScoringGroup(context, _currentEventGuid);
				// Section letters are translated to ids once, up front. Each key then runs its own
				// database query in the loop below.
				var keys = boardResultModels.Select(model => (SectionId: mapping.SafeGet(model.SectionLetterId).Id,
													model.TableNumberId,
													model.RoundId,
													model.BoardId, model.ScoringSide, model.SuspicionLevel)).ToList();

				var boardResults = new List<BoardResult>();
				foreach (var key in keys)
				{
					var boardResult = context.BoardResults.FirstOrDefault(br => br.SectionId == key.SectionId &&
																				br.TableNumber == key.TableNumberId &&
																				br.RoundNumber == key.RoundId &&
																				br.BoardNumber == key.BoardId && br.ScoringSide == key.ScoringSide);
					if (boardResult != null)
					{
						boardResult.SuspicionLevel = key.SuspicionLevel;
						boardResults.Add(boardResult);
					}
				}

				// A false result from UpdateBoardResults is reported as an unsuccessful save with
				// no count.
				if (!UpdateBoardResults(context, boardResults))
				{
					return new SaveRecordsResult() { Success = false };
				}

				return new() { NumberOfUpdatedRecords = boardResults.Count(), Success = true };
			}
		}
		catch (Exception exception)
		{
			CompositeErrorLogger.Error(exception);
			return new SaveRecordsResult() { Success = false };
		}
		finally
		{
			// The timer is stopped in finally, so it is stopped on every return and on exceptions.
			_performanceLogger.Stop(nameof(IBwsWriter.UpdateSuspiciousContracts), dataProvider: nameof(EntityFrameworkSqLiteBwsDataProvider));
		}
	}

	/// <summary>
	/// Both typed entry points share one routine. IEnumerable covariance lets the typed sequences
	/// pass as QuavovioSettingsDTO.
	/// </summary>
	SaveRecordsResult IBwsWriter.AddOrUpdateQuavovio2Settings(IEnumerable<Quavovio2SettingsDTO> bm2Settings)
	{
		return AddOrUpdateQuavovioSettings(bm2Settings);
	}

	SaveRecordsResult IBwsWriter.AddOrUpdateQuavovio3Settings(IEnumerable<Quavovio3SettingsDTO> bm3Settings)
	{
		return AddOrUpdateQuavovioSettings(bm3Settings);
	}

	/// <summary>
	/// Updates or adds quavovio settings
	/// </summary>
	/// <param name="bmSettings">The settings to update or add.</param>
	protected SaveRecordsResult AddOrUpdateQuavovioSettings(IEnumerable<QuavovioSettingsDTO> bmSettings)
	{
		DebugLogger.Debug($"{nameof(AddOrUpdateQuavovioSettings)}()");

		try
		{
			_performanceLogger.Start();

			using var context = new BcsSqLiteDataContext();

			var settings = new List<SectionQuavovioSetting>();

			foreach (var bmSetting in bmSettings)
			{
				// Settings whose section letters resolve to id 0 are skipped without any log
				// entry.
				var sectionId = GetSectionIdForLetter(context, bmSetting.SectionLetters);

				if (sectionId != 0)
				{
					var entitySectionQuavovioSettings = new List<SectionQuavovioSetting>();

					// A DTO of any other type leaves the list empty and adds no rows.
					switch (bmSetting)
					{
						case Quavovio2SettingsDTO bm2:
							entitySectionQuavovioSettings = Setting.Create(bm2, sectionId);
							break;

						case Quavovio3SettingsDTO bm3:
							entitySectionQuavovioSettings = Setting.Create(bm3, sectionId);
							break;

						default: break;
					}

					settings.AddRange(entitySectionQuavovioSettings);
				}
			}

			// An empty result still counts as success, with zero updated records.
			if (settings.Any())
			{
				// All collected rows are upserted in one bulk operation. The reported count is the
				// number of setting rows, not the number of DTOs.
				context.BulkInsertOrUpdate(settings);

				return new SaveRecordsResult()
				{
					Success = true,
					NumberOfUpdatedRecords = settings.Count()
				};
			}

			return new SaveRecordsResult()
			{
				Success = true,
				NumberOfUpdatedRecords = 0
			};

		}
		catch (Exception exception)
		{
			CompositeErrorLogger.Error(exception);
			return new SaveRecordsResult() { Success = false };
		}
		finally
		{
			_performanceLogger.Stop(nameof(AddOrUpdateQuavovioSettings), dataProvider: nameof(EntityFrameworkSqLiteBwsDataProvider));
		}
	}

	#endregion
}
