using System;
using System.Collections.Generic;
using System.Data;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Configuration.MultiUser;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;

namespace FendaVia.Em2s.Data.Sql
{
    /// <summary>
    /// The configuration versions in the table [em2s].[ConfigurationVersion], and the users' drafts
    /// in the user tables, in the database of the connection string "ConfigurationRepository" (or
    /// "DefaultEm2sRepository").
    /// </summary>
    internal sealed class SqlConfigurationVersionRepository : IConfigurationVersionRepository
    {
        private const string ConnectionStringName = "ConfigurationRepository";

        private const string Columns =
            "[PreviousId], [Name], [Description], [StartDate], [EndDate], [LastChangesTime], [LastAutoConfigurationTime], [LastValidationTime], [SaveAllEntitiesRequired], [UserId]";

        /// <summary>The version still open, the one a user's draft is made on.</summary>
        private const string CurrentVersionId = "(SELECT [Id] FROM [em2s].[ConfigurationVersion] WHERE [EndDate] IS NULL)";

        /// <summary>A user's property row (u) that stands for the shared row of the named table.</summary>
        private const string SamePropertyValue =
            "u.[ObjectId] = {0}.[ObjectId] AND u.[Name] = {0}.[Name]" +
            " AND (u.[Index] = {0}.[Index] OR (u.[Index] IS NULL AND {0}.[Index] IS NULL))" +
            " AND (u.[CollectionId] = {0}.[CollectionId] OR (u.[CollectionId] IS NULL AND {0}.[CollectionId] IS NULL))";

        private const string SameVersionedPropertyValue = SamePropertyValue +
            " AND (u.[StartConfigurationVersionId] = {0}.[StartConfigurationVersionId] OR (u.[StartConfigurationVersionId] IS NULL AND {0}.[StartConfigurationVersionId] IS NULL))";

        /// <summary>A user's object row (u) that stands for the shared row of the same span.</summary>
        private const string SameObject = "u.[Id] = [Object].[Id] AND u.[StartConfigurationVersionId] = [Object].[StartConfigurationVersionId]";

        private const string PropertyColumns =
            "[Name], [Index], [StringValue], [DecimalValue], [DateTimeValue], [GeometryValue], [GuidValue], [BinaryValue], [ObjectValue], [IsInnerObject], [CollectionValue], [ObjectId], [CollectionId], [StartConfigurationVersionId], [EndConfigurationVersionId]";

        private readonly string connectionString;

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlConfigurationVersionRepository"/> class.
        /// </summary>
        /// <param name="configuration">The configuration holding the connection string.</param>
        /// <exception cref="InvalidOperationException">The connection string is missing.</exception>
        public SqlConfigurationVersionRepository(IConfiguration configuration)
        {
            this.connectionString = configuration.GetConnectionStringWithDefaultFallback(ConnectionStringName)
                ?? throw new InvalidOperationException(StringHelper.FormatCurrentCulture(ConfigurationResources.NoConnectionString, ConnectionStringName));
        }

        /// <inheritdoc/>
        public int Add(ConfigurationVersionInfo version)
        {
            ValidationHelper.IsNotNull(version, nameof(version));

            return this.Execute(command =>
            {
                command.CommandText = "INSERT INTO [em2s].[ConfigurationVersion] (" + Columns + ") OUTPUT INSERTED.[Id] VALUES (" +
                    "@previousId, @name, @description, @startDate, @endDate, @lastChangesTime, @lastAutoConfigurationTime, @lastValidationTime, @saveAllEntitiesRequired, @userId)";
                AddParameters(command, version);
                return Convert.ToInt32(command.ExecuteScalar());
            });
        }

        /// <inheritdoc/>
        public ConfigurationVersionInfo[] Get(ConfigurationVersionCriteria criteria)
        {
            ValidationHelper.IsNotNull(criteria, nameof(criteria));

            return this.Execute(command =>
            {
                command.CommandText = "SELECT v.[Id], " + Columns.Replace("[", "v.[") + "," +
                    " CASE WHEN EXISTS (SELECT 1 FROM [em2s].[Simulation] s WHERE s.[ConfigurationVersionId] = v.[Id]) THEN 1 ELSE 0 END" +
                    " FROM [em2s].[ConfigurationVersion] v";
                if (criteria.VersionId.HasValue)
                {
                    command.CommandText += " WHERE v.[Id] = @id";
                    AddParameter(command, "id", DbType.Int32, criteria.VersionId.Value);
                }

                command.CommandText += " ORDER BY v.[Id]";

                var versions = new List<ConfigurationVersionInfo>();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        versions.Add(ReadVersion(reader));
                    }
                }

                return versions.ToArray();
            });
        }

        /// <inheritdoc/>
        public void Update(ConfigurationVersionInfo version)
        {
            ValidationHelper.IsNotNull(version, nameof(version));

            this.Execute(command =>
            {
                command.CommandText = "UPDATE [em2s].[ConfigurationVersion] SET [PreviousId] = @previousId, [Name] = @name, [Description] = @description," +
                    " [StartDate] = @startDate, [EndDate] = @endDate, [LastChangesTime] = @lastChangesTime, [LastAutoConfigurationTime] = @lastAutoConfigurationTime," +
                    " [LastValidationTime] = @lastValidationTime, [SaveAllEntitiesRequired] = @saveAllEntitiesRequired, [UserId] = @userId WHERE [Id] = @id";
                AddParameters(command, version);
                AddParameter(command, "id", DbType.Int32, version.Id.Value);
                command.ExecuteNonQuery();
                return 0;
            });
        }

        /// <summary>
        /// Deletes a version with what was written in it: the objects and values it started, the
        /// values and objects it closed opened again, and, when it is the open version, the users'
        /// drafts made on it.
        /// </summary>
        /// <param name="id">The identifier of the version.</param>
        public void Delete(int id)
        {
            const string PreviousVersionId = "(SELECT [PreviousId] FROM [em2s].[ConfigurationVersion] WHERE [Id] = @id)";
            const string IsOpen = "EXISTS (SELECT 1 FROM [em2s].[ConfigurationVersion] WHERE [Id] = @id AND [EndDate] IS NULL)";

            this.Execute(command =>
            {
                command.CommandText =
                    // The values with no version of an object it started go with it, unless the object was
                    // there in another version too (added again here after a deletion).
                    "DELETE FROM [ObjectProperty] WHERE [StartConfigurationVersionId] = @id OR ([ObjectId] IN (SELECT [Id] FROM [Object] WHERE [StartConfigurationVersionId] = @id)" +
                    " AND [ObjectId] NOT IN (SELECT [Id] FROM [Object] WHERE [StartConfigurationVersionId] <> @id));" +
                    "UPDATE [ObjectProperty] SET [EndConfigurationVersionId] = NULL WHERE [EndConfigurationVersionId] = " + PreviousVersionId + ";" +
                    "DELETE FROM [Object] WHERE [StartConfigurationVersionId] = @id;" +
                    "UPDATE [Object] SET [EndConfigurationVersionId] = NULL WHERE [EndConfigurationVersionId] = " + PreviousVersionId + ";" +
                    "DELETE FROM [UserObjectProperty] WHERE " + IsOpen + ";" +
                    "DELETE FROM [UserObject] WHERE " + IsOpen + ";" +
                    "DELETE FROM [em2s].[ConfigurationVersion] WHERE [Id] = @id";
                AddParameter(command, "id", DbType.Int32, id);
                command.ExecuteNonQuery();
                return 0;
            });
        }

        /// <summary>
        /// Merges a user's draft into the shared version: the values the user changed in place or
        /// deleted replace or leave the shared rows, the values and objects the user closed are
        /// closed, the user's new values and objects are added; the other users' draft rows of the
        /// same objects and values are flagged as conflicted, and the user's draft is emptied. A user
        /// who is not defined works on the shared version and has no draft.
        /// </summary>
        /// <param name="user">The user.</param>
        public void CloseUserVersion(ConfigurationUser user)
        {
            if (user?.IsDefined != true)
            {
                return;
            }

            string samePropertyRow = string.Format(SameVersionedPropertyValue, "[ObjectProperty]");

            this.Execute(command =>
            {
                command.CommandText =
                    // Values changed in place or deleted: the shared row goes (a changed one comes back below).
                    "DELETE FROM [ObjectProperty] WHERE [Type] = 0 AND EXISTS (SELECT 1 FROM [UserObjectProperty] u WHERE u.[UserId] = @userId AND " + samePropertyRow +
                    " AND (u.[EndConfigurationVersionId] IS NULL OR u.[EndConfigurationVersionId] >= " + CurrentVersionId + "));" +
                    // Values closed in the draft (ended at the previous version).
                    "UPDATE [ObjectProperty] SET [EndConfigurationVersionId] = (SELECT MAX(u.[EndConfigurationVersionId]) FROM [UserObjectProperty] u WHERE u.[UserId] = @userId AND " + samePropertyRow + ")" +
                    " WHERE [Type] = 0 AND EXISTS (SELECT 1 FROM [UserObjectProperty] u WHERE u.[UserId] = @userId AND " + samePropertyRow + " AND u.[EndConfigurationVersionId] IS NOT NULL);" +
                    "INSERT INTO [ObjectProperty] (" + PropertyColumns + ", [Type]) SELECT " + PropertyColumns.Replace("[", "u.[") + ", 0" +
                    " FROM [UserObjectProperty] u WHERE u.[UserId] = @userId AND u.[EndConfigurationVersionId] IS NULL;" +
                    // Objects deleted in the draft: those of the open version go, the older ones are closed.
                    "DELETE FROM [Object] WHERE [StartConfigurationVersionId] = " + CurrentVersionId +
                    " AND EXISTS (SELECT 1 FROM [UserObject] u WHERE u.[UserId] = @userId AND " + SameObject + " AND u.[EndConfigurationVersionId] IS NOT NULL);" +
                    "UPDATE [Object] SET [TypeName] = (SELECT u.[TypeName] FROM [UserObject] u WHERE u.[UserId] = @userId AND " + SameObject + ")," +
                    " [EndConfigurationVersionId] = (SELECT u.[EndConfigurationVersionId] FROM [UserObject] u WHERE u.[UserId] = @userId AND " + SameObject + ")" +
                    " WHERE EXISTS (SELECT 1 FROM [UserObject] u WHERE u.[UserId] = @userId AND " + SameObject + ");" +
                    "INSERT INTO [Object] ([Id], [TypeName], [RootId], [StartConfigurationVersionId], [EndConfigurationVersionId])" +
                    " SELECT u.[Id], u.[TypeName], u.[RootId], u.[StartConfigurationVersionId], u.[EndConfigurationVersionId] FROM [UserObject] u" +
                    " WHERE u.[UserId] = @userId AND u.[EndConfigurationVersionId] IS NULL" +
                    " AND NOT EXISTS (SELECT 1 FROM [Object] o WHERE o.[Id] = u.[Id] AND o.[StartConfigurationVersionId] = u.[StartConfigurationVersionId]);" +
                    // The other users' drafts of what this user changed are now in conflict.
                    "UPDATE [UserObject] SET [Conflicted] = 1 WHERE [UserId] <> @userId AND [Id] IN (SELECT u.[Id] FROM [UserObject] u WHERE u.[UserId] = @userId);" +
                    "UPDATE [UserObjectProperty] SET [Conflicted] = 1 WHERE [UserId] <> @userId AND EXISTS (SELECT 1 FROM [UserObjectProperty] u WHERE u.[UserId] = @userId AND " +
                    string.Format(SamePropertyValue, "[UserObjectProperty]") + ");" +
                    "DELETE FROM [UserObjectProperty] WHERE [UserId] = @userId;" +
                    "DELETE FROM [UserObject] WHERE [UserId] = @userId";
                AddParameter(command, "userId", DbType.String, user.UserId);
                command.ExecuteNonQuery();
                return 0;
            });
        }

        /// <summary>
        /// Counts a user's draft: the root entities it changes, and its changes (one per object row
        /// and one per property value).
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns>The statistics of the draft.</returns>
        public UserModificationStats GetUserModificationStats(ConfigurationUser user)
        {
            return this.Execute(command =>
            {
                command.CommandText =
                    "SELECT (SELECT COUNT(*) FROM (SELECT o.[RootId] FROM [UserObject] o WHERE o.[UserId] = @userId" +
                    " UNION SELECT f.[RootId] FROM [UserObjectProperty] p INNER JOIN FilteredObject(@userId) f ON f.[Id] = p.[ObjectId] WHERE p.[UserId] = @userId) e)," +
                    " (SELECT COUNT(*) FROM [UserObject] WHERE [UserId] = @userId)" +
                    " + (SELECT COUNT(*) FROM (SELECT DISTINCT [ObjectId], [Name], [Index], [CollectionId] FROM [UserObjectProperty] WHERE [UserId] = @userId) p)";
                AddParameter(command, "userId", DbType.String, (string)user);
                using (var reader = command.ExecuteReader())
                {
                    reader.Read();
                    return new UserModificationStats(Convert.ToInt32(reader.GetValue(0)), Convert.ToInt32(reader.GetValue(1)));
                }
            });
        }

        /// <inheritdoc/>
        public void ResetUserModifications(ConfigurationUser user)
        {
            this.Execute(command =>
            {
                command.CommandText = "DELETE FROM [UserObjectProperty] WHERE [UserId] = @userId; DELETE FROM [UserObject] WHERE [UserId] = @userId";
                AddParameter(command, "userId", DbType.String, (string)user);
                command.ExecuteNonQuery();
                return 0;
            });
        }

        private static void AddParameters(SqlCommand command, ConfigurationVersionInfo version)
        {
            AddParameter(command, "previousId", DbType.Int32, version.PreviousId);
            AddParameter(command, "name", DbType.String, version.Name);
            AddParameter(command, "description", DbType.String, version.Description);
            AddParameter(command, "startDate", DbType.DateTime2, version.StartDate);
            AddParameter(command, "endDate", DbType.DateTime2, version.EndDate);
            AddParameter(command, "lastChangesTime", DbType.DateTime2, version.LastChangesTime);
            AddParameter(command, "lastAutoConfigurationTime", DbType.DateTime2, version.LastAutoConfigurationTime);
            AddParameter(command, "lastValidationTime", DbType.DateTime2, version.LastValidationTime);
            AddParameter(command, "saveAllEntitiesRequired", DbType.Boolean, version.SaveAllEntitiesRequired);
            AddParameter(command, "userId", DbType.String, version.UserId);
        }

        private static void AddParameter(SqlCommand command, string name, DbType type, object value)
        {
            command.Parameters.Add(new SqlParameter(name, value ?? DBNull.Value) { DbType = type });
        }

        /// <summary>
        /// The dates are stored as UTC without a kind, and come back as UTC.
        /// </summary>
        private static ConfigurationVersionInfo ReadVersion(SqlDataReader reader)
        {
            DateTime? ReadDate(int ordinal) => reader.IsDBNull(ordinal) ? null : DateTime.SpecifyKind(reader.GetDateTime(ordinal), DateTimeKind.Utc);

            var additionalInfo = new ConfigurationVersionAdditionalInfo
            {
                Description = reader.IsDBNull(3) ? string.Empty : reader.GetString(3),
                EndDate = ReadDate(5),
                LastChangesTime = ReadDate(6).Value,
                LastAutoConfigurationTime = ReadDate(7).Value,
                LastValidationTime = ReadDate(8),
                SaveAllEntitiesRequired = reader.GetBoolean(9),
                UserId = reader.IsDBNull(10) ? null : reader.GetString(10),
                IsLinkedToSimulations = Convert.ToInt32(reader.GetValue(11)) != 0,
            };

            return new ConfigurationVersionInfo(
                reader.GetInt32(0),
                reader.IsDBNull(1) ? null : reader.GetInt32(1),
                reader.GetString(2),
                ReadDate(4).Value,
                additionalInfo);
        }

        /// <summary>
        /// Runs the work on an open connection, in one transaction.
        /// </summary>
        private T Execute<T>(Func<SqlCommand, T> work)
        {
            using var connection = new SqlConnection(this.connectionString);
            connection.Open();
            using var transaction = connection.BeginTransaction();
            using var command = connection.CreateCommand();
            command.Transaction = transaction;

            T result = work(command);
            transaction.Commit();
            return result;
        }
    }
}
