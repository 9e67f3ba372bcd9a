using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace FendaVia.Em2s.Data.Sql
{
    /// <summary>
    /// Builds the command for the <see cref="SqlBulkEditionHierarchyEntityProviderRepository"/>.
    /// </summary>
    internal static class SqlBulkEditionHierarchyEntityCommandBuilder
    {
        /// <summary>
        /// The stored procedure must return the object identifier as its first column, because the
        /// reader reads it by this position.
        /// </summary>
        internal const int ObjectIdIndex = 0;
        private const string BulkEditionHierarchyEntityStoredProcedure = "[em2s].[GetChildObjects]";
        private const string ParentIdentifierParameter = "@parentId";
        private const string TypesParameter = "@types";
        private const string UserIdParameter = "@userId";

        /// <summary>
        /// Creates the command for the specified <paramref name="connection"/>.
        /// </summary>
        /// <param name="connection">
        /// The <see cref="DbConnection"/> to use to create the command.
        /// </param>
        /// <param name="parentId">
        /// The <see cref="Guid"/> representing the identifier of the hierarchy entity whose descendant need
        /// to be filtered out.
        /// </param>
        /// <param name="types">
        /// The collection of <see cref="Type"/> to filter objects.
        /// </param>
        /// <param name="user">
        /// The <see cref="ConfigurationUser"/> which the command is sent from.
        /// </param>
        /// <returns>
        /// A new <see cref="DbCommand"/>.
        /// </returns>
        public static DbCommand Build(DbConnection connection, Guid? parentId, IEnumerable<Type> types, ConfigurationUser user)
        {
            var command = connection.CreateCommand();
            command.CommandText = BulkEditionHierarchyEntityStoredProcedure;
            command.CommandType = CommandType.StoredProcedure;
            DbParameter parentIdParameter = command.CreateParameter();
            parentIdParameter.DbType = DbType.Guid;
            parentIdParameter.ParameterName = ParentIdentifierParameter;
            // A null parent id is sent as DBNull, so the procedure receives SQL NULL rather than
            // an empty Guid.
            parentIdParameter.Value = parentId != null ? parentId.GetValueOrDefault() : (object)DBNull.Value;
            command.Parameters.Add(parentIdParameter);
            DbParameter typesNamesParameter = command.CreateParameter();
            typesNamesParameter.DbType = DbType.String;
            typesNamesParameter.ParameterName = TypesParameter;
            // Type names are joined with ';', so the procedure must split on the same separator.
            // An empty type list produces an empty string.
            typesNamesParameter.Value = string.Join(";", types.Select((Type p) => ReflectionHelper.GetShortTypeName(p)));
            command.Parameters.Add(typesNamesParameter);
            // The user parameter is added only for a defined user; otherwise the procedure must
            // rely on its default for @userId.
            if (!user.IsDefined)
            {
                return command;
            }

            DbParameter userIdParameter = command.CreateParameter();
            userIdParameter.DbType = DbType.String;
            userIdParameter.ParameterName = UserIdParameter;
            userIdParameter.Value = user.UserId;
            command.Parameters.Add(userIdParameter);
            return command;
        }
    }
}
