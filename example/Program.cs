/*
 * Runs the data provider end to end on one SQLite file. The file is the first argument made
 * absolute, or else a new uniquely named file in the temp folder. The same provider object first
 * writes the sample event and one board result, then reads back the session overview, the
 * section's seating and the stored board result, and prints them to the console.
 */
using BellaLin.Quavovio.EfSqLiteDataProvider;
using BellaLin.Quavovio.EfSqLiteDataProvider.Context;
using BellaLin.Quavovio3.Infrastructure.Interfaces;
using Example;

// Does the host's part: names the database file, migrates it, creates an event and stores one board result.
BcsSqLiteDataContext.FullDbatabasePath = args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(Path.GetTempPath(), $"example-{Guid.NewGuid():N}.db");
BcsSqLiteDataContext.UpdateDatabase();

// Guid format "N" gives 32 hex digits with no dashes, which are then upper-cased; the session GUID
// below is built the same way.
var eventGuid = Guid.NewGuid().ToString("N").ToUpperInvariant();
var sessionGuid = Guid.NewGuid().ToString("N").ToUpperInvariant();
var provider = new EntityFrameworkSqLiteBwsDataProvider(eventGuid, () => false, () => null);
// One object serves as both writer and reader, so each cast throws InvalidCastException if the
// provider stops implementing that interface.
var writer = (IBwsWriter)provider;
var reader = (IBwsReader)provider;

// The last three collections are passed empty, so only the session, its players and their seats
// are sent.
bool created = writer.CreateEvent([SampleEvent.Session(eventGuid, sessionGuid)], BcsSqLiteDataContext.FullDbatabasePath,
    SampleEvent.Players(sessionGuid), SampleEvent.Participations(sessionGuid), [], [], []);
Console.WriteLine($"Database {BcsSqLiteDataContext.FullDbatabasePath}: event {eventGuid} created: {created}");
// The result names section "A", table 1, round 1, board 1, which matches the seating and movement
// that CreateEvent has just stored.
Console.WriteLine($"Board result stored: {writer.HandleEventQueueItem(SampleEvent.Result(), false)}");

foreach (var session in reader.GetEventsOverview())
{
    Console.WriteLine($"Session {session.Name} ({session.SessionGuid}): " +
                      string.Join(", ", session.Sections.Select(section => $"section {section.SectionLetterId} with {section.Tables.Count} tables")));
}
foreach (var participation in reader.GetParticipationsForSection("A", 1, false))
{
    Console.WriteLine($"Round {participation.RoundId}, table {participation.TableNumberId}, {participation.Position}: player {participation.PlayerNumberId}");
}
foreach (var result in reader.GetBoardResults("A", false, [1]))
{
    Console.WriteLine($"Board {result.BoardNumber}: NS pair {result.NorthSouthResult.PairPlayer} / EW pair {result.EastWestResult.PairPlayer}, " +
                      $"{(int)result.NorthSouthResult.Level}{result.NorthSouthResult.Denomination} by {result.NorthSouthResult.DeclarerDirection}, {result.NorthSouthResult.Tricks} tricks");
}
