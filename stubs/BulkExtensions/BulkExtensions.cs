// Stands in for outside code: the EFCore.BulkExtensions package (only the four calls the provider makes).
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;

namespace EFCore.BulkExtensions;

/// <summary>
/// Writes rows with parameterised SQL on the context's connection, outside the change tracker. Tables, columns,
/// keys and value conversions come from the context's model, so rows read back as SaveChanges would store them.
/// Each call runs in one transaction (or a savepoint of the context's current one): all rows or none.
/// </summary>
public static class BulkInsertExtensions
{
    private enum Operation
    {
        Insert,
        Update,
        InsertOrUpdate,
        Delete
    }

    /// <summary>Inserts every row; a key or unique clash throws.</summary>
    public static void BulkInsert<T>(this DbContext context, IEnumerable<T> entities) where T : class =>
        Execute(context, entities, Operation.Insert);

    /// <summary>Updates the non-key columns of every row by key; rows that do not exist are ignored.</summary>
    public static void BulkUpdate<T>(this DbContext context, IEnumerable<T> entities) where T : class =>
        Execute(context, entities, Operation.Update);

    /// <summary>Inserts rows, or updates all non-key columns when the primary key exists.</summary>
    public static void BulkInsertOrUpdate<T>(this DbContext context, IEnumerable<T> entities) where T : class =>
        Execute(context, entities, Operation.InsertOrUpdate);

    /// <summary>Deletes rows by key.</summary>
    public static void BulkDelete<T>(this DbContext context, IEnumerable<T> entities) where T : class =>
        Execute(context, entities, Operation.Delete);

    /// <summary>
    /// Each public call reaches this method with nothing but its rows. The package's own bulk calls
    /// also take an optional BulkConfig and a progress callback, but these stubs give no way to
    /// pass per-call options.
    /// </summary>
    private static void Execute<T>(DbContext context, IEnumerable<T> entities, Operation operation) where T : class
    {
        var rows = (entities is IQueryable<T> query ? query.AsNoTracking() : entities).ToList();
        if (rows.Count == 0)
        {
            return;
        }
        var database = context.Database;
        var sql = context.GetService<ISqlGenerationHelper>();
        var commands = new Dictionary<Type, (DbCommand Command, IProperty[] Properties)>();
        const string savepoint = "BulkExtensions";
        database.OpenConnection();
        try
        {
            using var ownTransaction = database.CurrentTransaction == null ? database.BeginTransaction() : null;
            var transaction = database.CurrentTransaction;
            if (ownTransaction == null)
            {
                transaction.CreateSavepoint(savepoint);
            }
            try
            {
                foreach (var row in rows)
                {
                    if (!commands.TryGetValue(row.GetType(), out var prepared))
                    {
                        prepared = Prepare(context, sql, row.GetType(), operation, transaction.GetDbTransaction());
                        commands.Add(row.GetType(), prepared);
                    }
                    prepared.Command.Parameters.Clear();
                    for (var i = 0; i < prepared.Properties.Length; i++)
                    {
                        var property = prepared.Properties[i];
                        var value = property.GetGetter().GetClrValueUsingContainingEntity(row);
                        prepared.Command.Parameters.Add(
                            property.GetRelationalTypeMapping().CreateParameter(prepared.Command, "@p" + i, value, property.IsNullable));
                    }
                    prepared.Command.ExecuteNonQuery();
                }
                if (ownTransaction != null)
                {
                    ownTransaction.Commit();
                }
                else
                {
                    transaction.ReleaseSavepoint(savepoint);
                }
            }
            catch
            {
                if (ownTransaction != null)
                {
                    ownTransaction.Rollback();
                }
                else
                {
                    transaction.RollbackToSavepoint(savepoint);
                }
                throw;
            }
        }
        finally
        {
            foreach (var (command, _) in commands.Values)
            {
                command.Dispose();
            }
            database.CloseConnection();
        }
    }

    /// <summary>Builds the command for one entity type; its parameters @p0… follow the returned property order.</summary>
    private static (DbCommand, IProperty[]) Prepare(DbContext context, ISqlGenerationHelper sql, Type clrType,
        Operation operation, DbTransaction transaction)
    {
        var entityType = context.Model.FindEntityType(clrType)
            ?? throw new InvalidOperationException($"{clrType.Name} is not an entity type of {context.GetType().Name}.");
        var table = StoreObjectIdentifier.Table(entityType.GetTableName(), entityType.GetSchema());
        var keys = entityType.FindPrimaryKey().Properties.ToArray();
        var columns = entityType.GetProperties()
            .Where(property => !property.IsShadowProperty() && property.GetColumnName(table) != null).ToArray();
        var others = columns.Except(keys).ToArray();
        var ordered = operation switch
        {
            Operation.Update => others.Concat(keys).ToArray(),
            Operation.Delete => keys,
            _ => columns
        };
        string Column(IProperty property) => sql.DelimitIdentifier(property.GetColumnName(table));
        string Parameter(IProperty property) => "@p" + Array.IndexOf(ordered, property);
        string Assign(IEnumerable<IProperty> properties, string separator, Func<IProperty, string> value) =>
            string.Join(separator, properties.Select(property => $"{Column(property)} = {value(property)}"));
        var tableName = sql.DelimitIdentifier(table.Name, table.Schema);
        var insert = $"INSERT INTO {tableName} ({string.Join(", ", columns.Select(Column))}) " +
                     $"VALUES ({string.Join(", ", columns.Select(Parameter))})";
        var command = context.Database.GetDbConnection().CreateCommand();
        command.Transaction = transaction;
        command.CommandText = operation switch
        {
            Operation.Insert => insert,
            Operation.Update => $"UPDATE {tableName} SET {Assign(others.Length == 0 ? keys : others, ", ", Parameter)} " +
                                $"WHERE {Assign(keys, " AND ", Parameter)}",
            Operation.InsertOrUpdate => $"{insert} ON CONFLICT ({string.Join(", ", keys.Select(Column))}) DO " +
                (others.Length == 0 ? "NOTHING" : $"UPDATE SET {Assign(others, ", ", property => "excluded." + Column(property))}"),
            _ => $"DELETE FROM {tableName} WHERE {Assign(keys, " AND ", Parameter)}"
        };
        return (command, ordered);
    }
}
