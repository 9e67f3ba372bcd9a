-- Em2s database, PostgreSQL 15: what the T-SQL that the code writes needs from the engine.
-- Applied in file-name order by stubs/postgres/start, before the tables. The rest of the
-- translation (brackets, IF … ELSE batches, WITH RECURSIVE, NULL order, LIKE…) is done by the
-- Microsoft.Data.SqlClient stand-in in stubs/SqlClient.

-- SQL Server's bit is compared with 0/1 literals (IsInnerObject = 0) and with int parameters
-- (Conflicted = @conflicted, AddWithValue(…, 1 | 0)); PostgreSQL's boolean has no such operators.
CREATE FUNCTION public.tsql_bool_eq_int(boolean, integer) RETURNS boolean
    LANGUAGE sql IMMUTABLE AS 'SELECT $1 = ($2 <> 0)';
CREATE FUNCTION public.tsql_int_eq_bool(integer, boolean) RETURNS boolean
    LANGUAGE sql IMMUTABLE AS 'SELECT ($1 <> 0) = $2';
CREATE FUNCTION public.tsql_bool_ne_int(boolean, integer) RETURNS boolean
    LANGUAGE sql IMMUTABLE AS 'SELECT $1 <> ($2 <> 0)';
CREATE FUNCTION public.tsql_int_ne_bool(integer, boolean) RETURNS boolean
    LANGUAGE sql IMMUTABLE AS 'SELECT ($1 <> 0) <> $2';
CREATE OPERATOR public.= (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = public.tsql_bool_eq_int);
CREATE OPERATOR public.= (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = public.tsql_int_eq_bool);
CREATE OPERATOR public.<> (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = public.tsql_bool_ne_int);
CREATE OPERATOR public.<> (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = public.tsql_int_ne_bool);

-- … and set from integers (SET Conflicted = 1, VALUES (…, 0)): the built-in int -> boolean cast,
-- explicit only, is made usable in assignments, as SQL Server converts int to bit there.
UPDATE pg_catalog.pg_cast SET castcontext = 'a'
 WHERE castsource = 'integer'::regtype AND casttarget = 'boolean'::regtype;

-- T-SQL concatenates strings with +.
CREATE OPERATOR public.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = pg_catalog.textcat);
