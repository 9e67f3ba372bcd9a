-- Em2s database, PostgreSQL 15: the dependencies of the computed time series, stored by the
-- stateless mode when a series is saved (TimeSeries/Dependencies/ITimeSeriesDependenciesRepository):
-- one row per input series (DependencyId) of a series (TimeSeriesId).
CREATE TABLE em2s.timeseriesdependency (
    timeseriesid uuid NOT NULL,
    dependencyid uuid NOT NULL,
    PRIMARY KEY (timeseriesid, dependencyid)
);
CREATE INDEX timeseriesdependency_dependencyid ON em2s.timeseriesdependency (dependencyid);
