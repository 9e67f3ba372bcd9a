-- Em2s database, PostgreSQL 15: the routines that the code calls.

-- FilteredObject(@userId): the objects as that user sees them while editing a draft: the shared
-- rows that the user has no row for, and the user's rows. Conflicted and FromAutoConfig are NULL
-- on shared rows (no draft row) and the user row's flags otherwise.
CREATE FUNCTION filteredobject(userid text)
RETURNS TABLE (
    id                          uuid,
    typename                    text,
    rootid                      uuid,
    startconfigurationversionid integer,
    endconfigurationversionid   integer,
    conflicted                  boolean,
    fromautoconfig              boolean)
LANGUAGE sql STABLE AS $$
    SELECT o.id, o.typename, o.rootid, o.startconfigurationversionid, o.endconfigurationversionid,
           NULL::boolean, NULL::boolean
      FROM public.object o
     WHERE NOT EXISTS (SELECT 1 FROM public.userobject u WHERE u.userid = $1 AND u.id = o.id)
    UNION ALL
    SELECT u.id, u.typename, u.rootid, u.startconfigurationversionid, u.endconfigurationversionid,
           u.conflicted, u.fromautoconfig
      FROM public.userobject u
     WHERE u.userid = $1
$$;

-- FilteredObjectProperty(@userId): the property values as that user sees them: the shared rows
-- (configuration rows that the user has no row for with the same ObjectId, Name, Index,
-- CollectionId and StartConfigurationVersionId; simulation rows as they are) and the user's
-- rows that are still open (EndConfigurationVersionId NULL: a user row with an end version marks
-- the shared value as deleted or closed in the draft, and is itself hidden). User rows come out
-- with Type 0 (configuration) and no SimulationId, so the configuration filter keeps them.
CREATE FUNCTION filteredobjectproperty(userid text)
RETURNS TABLE (
    id                          bigint,
    name                        text,
    "index"                     integer,
    stringvalue                 text,
    decimalvalue                numeric(28,15),
    datetimevalue               timestamptz,
    geometryvalue               bytea,
    guidvalue                   uuid,
    binaryvalue                 bytea,
    objectvalue                 uuid,
    isinnerobject               boolean,
    collectionvalue             uuid,
    objectid                    uuid,
    collectionid                uuid,
    startconfigurationversionid integer,
    endconfigurationversionid   integer,
    simulationid                integer,
    "type"                      smallint,
    conflicted                  boolean,
    fromautoconfig              boolean)
LANGUAGE sql STABLE AS $$
    SELECT p.id, p.name, p."index", p.stringvalue, p.decimalvalue, p.datetimevalue, p.geometryvalue,
           p.guidvalue, p.binaryvalue, p.objectvalue, p.isinnerobject, p.collectionvalue, p.objectid,
           p.collectionid, p.startconfigurationversionid, p.endconfigurationversionid, p.simulationid,
           p."type", NULL::boolean, NULL::boolean
      FROM public.objectproperty p
     WHERE p."type" <> 0
        OR NOT EXISTS (
               SELECT 1
                 FROM public.userobjectproperty u
                WHERE u.userid = $1
                  AND u.objectid = p.objectid
                  AND u.name = p.name
                  AND u."index" IS NOT DISTINCT FROM p."index"
                  AND u.collectionid IS NOT DISTINCT FROM p.collectionid
                  AND u.startconfigurationversionid IS NOT DISTINCT FROM p.startconfigurationversionid)
    UNION ALL
    SELECT u.id, u.name, u."index", u.stringvalue, u.decimalvalue, u.datetimevalue, u.geometryvalue,
           u.guidvalue, u.binaryvalue, u.objectvalue, u.isinnerobject, u.collectionvalue, u.objectid,
           u.collectionid, u.startconfigurationversionid, u.endconfigurationversionid, NULL::integer,
           0::smallint, u.conflicted, u.fromautoconfig
      FROM public.userobjectproperty u
     WHERE u.userid = $1
       AND u.endconfigurationversionid IS NULL
$$;

-- [em2s].[GetChildObjects] (@parentId uniqueidentifier NULL, @types nvarchar, @userId nvarchar =
-- NULL), called as a stored procedure by SqlBulkEditionHierarchyEntityCommandBuilder (the
-- Microsoft.Data.SqlClient stand-in runs SELECT * FROM em2s.getchildobjects(parentid => …, …)).
-- Returns in column 0 the ids of the live objects (no end version) below @parentId through the
-- Parent references (property "ParentReference" of EntityBase), at any depth, or of all live
-- objects when @parentId is NULL, whose short type name is one of the ';'-separated @types (any
-- type when @types is empty). With a @userId, that user's draft is seen (FilteredObject…).
CREATE FUNCTION em2s.getchildobjects(parentid uuid, types text, userid text DEFAULT NULL)
RETURNS TABLE (id uuid)
LANGUAGE sql STABLE AS $$
    WITH RECURSIVE
    objects AS (
        SELECT o.id, o.typename FROM public.object o
         WHERE coalesce($3, '') = '' AND o.endconfigurationversionid IS NULL
        UNION ALL
        SELECT f.id, f.typename FROM public.filteredobject($3) f
         WHERE coalesce($3, '') <> '' AND f.endconfigurationversionid IS NULL
    ),
    parents AS (
        SELECT p.objectid, p.objectvalue FROM public.objectproperty p
         WHERE coalesce($3, '') = '' AND p.name = 'ParentReference' AND p.objectvalue IS NOT NULL
           AND p.isinnerobject IS NOT TRUE AND p."type" = 0 AND p.simulationid IS NULL
           AND p.endconfigurationversionid IS NULL
        UNION ALL
        SELECT f.objectid, f.objectvalue FROM public.filteredobjectproperty($3) f
         WHERE coalesce($3, '') <> '' AND f.name = 'ParentReference' AND f.objectvalue IS NOT NULL
           AND f.isinnerobject IS NOT TRUE AND f."type" = 0 AND f.simulationid IS NULL
           AND f.endconfigurationversionid IS NULL
    ),
    descendants (id) AS (
        SELECT p.objectid FROM parents p WHERE p.objectvalue = $1
        UNION
        SELECT p.objectid FROM parents p JOIN descendants d ON p.objectvalue = d.id
    )
    SELECT o.id
      FROM objects o
     WHERE ($1 IS NULL OR o.id IN (SELECT d.id FROM descendants d))
       AND (coalesce($2, '') = '' OR o.typename = ANY (string_to_array($2, ';')))
     ORDER BY o.id
$$;
