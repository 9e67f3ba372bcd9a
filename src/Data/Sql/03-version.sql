-- Em2s database, PostgreSQL 15: the version of this schema, read by SqlDatabase under the
-- application name "Em2s" (Em2sSqlDatabase.cs). The check requires at least the version of the
-- checking component's assembly (0.0.0.0 while the build writes none).
INSERT INTO em2s.databaseversion (applicationname, version) VALUES ('Em2s', '1.0.0.0');
