/*
 * Builds a fixed SQL Server query that returns ids of objects the current user can see. An id is
 * returned when the object itself carries the requested conflicted and auto-configuration flags,
 * or when it is the root of an object that has a property with those flags. When specific object
 * ids are requested, the result is also filtered to them.
 */
using Microsoft.Data.SqlClient;
using FendaVia.Em2s.Data;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace FendaVia.Em2s.Data.Sql
{
    internal static class SqlSelectConflictedObjectOfUserQueryBuilder
    {
        public static DbCommand Build( ObjectCriteria query, DbProviderFactory databaseProviderFactory, SqlObjectRepositoryProviderContext context )
        {
            ValidationHelper.IsNotNull( query, nameof( query ) );
            ValidationHelper.IsNotNull( databaseProviderFactory, nameof( databaseProviderFactory ) );
            ValidationHelper.IsNotNull( context, nameof( context ) );

            // CONF_PROP lists objects with a flagged property. CONF_OBJ_OF_PROP seeds each such
            // object and its root, then recursively adds objects that are not their own root.
            // CONF_RESULT unions directly flagged objects with the RootId of rows whose Id equals
            // RootId.
            var command = new SqlCommand( @"
WITH CONF_PROP
AS(
	SELECT ObjectId
	FROM FilteredObjectProperty(@userId)
	WHERE Conflicted = @conflicted AND FromAutoConfig = @fromAutoConfig
),
CONF_OBJ_OF_PROP
AS (
	SELECT OBJ.Id as Id, OBJ.RootId RootId
	FROM CONF_PROP
	JOIN FilteredObject(@userId) OBJ
	ON OBJ.ID = CONF_PROP.ObjectId
	UNION
	SELECT OBJ.RootId as Id, OBJ.RootId RootId
	FROM CONF_PROP
	JOIN FilteredObject(@userId) OBJ
	ON OBJ.ID = CONF_PROP.ObjectId
	UNION ALL
	SELECT OBJ.Id, OBJ.RootId
	FROM FilteredObject(@userId) OBJ
	JOIN CONF_OBJ_OF_PROP
	ON CONF_OBJ_OF_PROP.RootId = OBJ.Id AND OBJ.Id <> OBJ.RootId
),
CONF_RESULT
AS (
	SELECT Id
	FROM FilteredObject(@userId)
	WHERE Conflicted = @conflicted AND FromAutoConfig = @fromAutoConfig
	UNION
	SELECT RootId 
	FROM CONF_OBJ_OF_PROP
	WHERE CONF_OBJ_OF_PROP.Id = CONF_OBJ_OF_PROP.RootId
)
SELECT Id 
FROM CONF_RESULT" );
            // An unset flag counts as false. A null Conflicted binds 0, so the query then matches
            // unflagged rows rather than ignoring the flag.
            command.Parameters.AddWithValue( "conflicted", query.Conflicted.GetValueOrDefault() ? 1 : 0 );
            command.Parameters.AddWithValue( "fromAutoConfig", query.FromAutoConfiguration.GetValueOrDefault() ? 1 : 0 );
            command.Parameters.AddWithValue( "userId", context.RepositoryContext.User.UserId );
            
            // Get specific entity ids
            if ( query.ObjectIds.Count > 0 )
            {
                // Each id gets its own parameter, so three ids yield IN
                // (@entityId0,@entityId1,@entityId2). An empty list leaves the result unfiltered.
                var list = new string[ query.ObjectIds.Count ];
                for ( int index = 0; index < query.ObjectIds.Count; index++ )
                {
                    Guid id = query.ObjectIds[ index ];
                    list[index] = $@"@entityId{index}";
                    command.Parameters.AddWithValue( $@"entityId{index}", id );
                }

                command.CommandText += @" WHERE Id IN (" + string.Join( ",", list ) + ")";
            }

            return command;
        }
    }
}
