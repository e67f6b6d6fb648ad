-- PostgreSQL schema of the webSCADA database: the tables, and one function per stored procedure
-- that the DAL calls (same name in lower case). The SQL Server stand-in (stubs/SqlServer) calls
-- them by parameter name; its header says how their answers come back. Loaded at every start.

CREATE TABLE IF NOT EXISTS users (
    userid serial PRIMARY KEY,
    name varchar(50) NOT NULL,
    loginname varchar(20) NOT NULL UNIQUE,
    password char(40) NOT NULL,
    role varchar(20) NOT NULL
);

CREATE TABLE IF NOT EXISTS district (
    districtid serial PRIMARY KEY,
    districtname varchar(50) NOT NULL,
    parentdistrictid int REFERENCES district (districtid),
    sort int NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS station (
    stationid serial PRIMARY KEY,
    stationsn int NOT NULL UNIQUE,
    stationname varchar(50) NOT NULL,
    equipmentname varchar(50) NOT NULL,
    districtid int NOT NULL REFERENCES district (districtid),
    postinterval int NOT NULL,
    collectinterval int NOT NULL,
    sort int NOT NULL DEFAULT 0,
    longitude numeric(10, 6) NOT NULL,
    latitude numeric(10, 6) NOT NULL
);

CREATE TABLE IF NOT EXISTS sensor (
    sensorid serial PRIMARY KEY,
    sensorname varchar(20) NOT NULL,
    channel varchar(3) NOT NULL,
    stationsn int NOT NULL REFERENCES station (stationsn) ON UPDATE CASCADE ON DELETE CASCADE,
    unit varchar(10) NOT NULL,
    sort int NOT NULL DEFAULT 0,
    parentsensorid int REFERENCES sensor (sensorid) ON DELETE SET NULL,
    UNIQUE (stationsn, channel)
);

CREATE TABLE IF NOT EXISTS alarmsetting (
    id serial PRIMARY KEY,
    sensorid int NOT NULL REFERENCES sensor (sensorid) ON DELETE CASCADE,
    alarmname varchar(50) NOT NULL,
    alarmtype smallint NOT NULL,
    litmitvalue float8 NOT NULL,
    UNIQUE (sensorid, alarmtype)
);

-- The readings of the station packets, filled by SqlBulkCopy in the order of
-- usp_stationhistorydata_gettablestructure's columns.
CREATE TABLE IF NOT EXISTS stationhistorydata (
    stationsn int NOT NULL,
    channel varchar(3) NOT NULL,
    value float8 NOT NULL,
    postdatetime timestamp NOT NULL
);
CREATE INDEX IF NOT EXISTS stationhistorydata_reading ON stationhistorydata (stationsn, channel, postdatetime);

CREATE TABLE IF NOT EXISTS concernedstation (
    userid int NOT NULL REFERENCES users (userid) ON DELETE CASCADE,
    stationsn int NOT NULL REFERENCES station (stationsn) ON UPDATE CASCADE ON DELETE CASCADE,
    PRIMARY KEY (userid, stationsn)
);

-- Users -----------------------------------------------------------------------------------------

CREATE OR REPLACE FUNCTION usp_user_create(name text, loginname text, password text, role text) RETURNS int AS $$
    WITH added AS (
        INSERT INTO users (name, loginname, password, role) VALUES ($1, $2, $3, $4)
        ON CONFLICT (loginname) DO NOTHING RETURNING 1)
    SELECT coalesce((SELECT 1 FROM added), -1);
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION usp_user_validateuser(loginname text, password text) RETURNS boolean AS $$
    SELECT EXISTS (SELECT 1 FROM users u WHERE u.loginname = $1 AND u.password = $2);
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION usp_user_gets() RETURNS TABLE (userid int, name text, loginname text, role text) AS $$
    SELECT u.userid, u.name, u.loginname, u.role FROM users u ORDER BY u.userid;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION usp_user_getbyloginname(loginname text) RETURNS TABLE (userid int, name text, loginname text, role text) AS $$
    SELECT u.userid, u.name, u.loginname, u.role FROM users u WHERE u.loginname = $1;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION usp_user_getbyuserid(userid int) RETURNS TABLE (userid int, name text, loginname text, role text) AS $$
    SELECT u.userid, u.name, u.loginname, u.role FROM users u WHERE u.userid = $1;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION usp_user_delete(userid int, OUT rowcount int) AS $$
    WITH gone AS (DELETE FROM users u WHERE u.userid = $1 RETURNING 1) SELECT count(*)::int FROM gone;
$$ LANGUAGE sql;

-- A null password keeps the old one.
CREATE OR REPLACE FUNCTION usp_user_update(userid int, name text, password text, role text, OUT rowcount int) AS $$
    WITH changed AS (
        UPDATE users u SET name = $2, password = coalesce($3, u.password), role = $4 WHERE u.userid = $1 RETURNING 1)
    SELECT count(*)::int FROM changed;
$$ LANGUAGE sql;

-- -1 for a wrong old password, 1 when changed.
CREATE OR REPLACE FUNCTION usp_user_changepassword(loginname text, password text, newpassword text) RETURNS int AS $$
    WITH changed AS (
        UPDATE users u SET password = $3 WHERE u.loginname = $1 AND u.password = $2 RETURNING 1)
    SELECT coalesce((SELECT 1 FROM changed), -1);
$$ LANGUAGE sql;

-- Districts -------------------------------------------------------------------------------------

-- Creates the default district, the root of the tree, when there is none.
CREATE OR REPLACE FUNCTION usp_district_init(OUT rowcount int) AS $$
    WITH added AS (
        INSERT INTO district (districtname, parentdistrictid, sort)
        SELECT '默认分区', NULL, 0 WHERE NOT EXISTS (SELECT 1 FROM district) RETURNING 1)
    SELECT count(*)::int FROM added;
$$ LANGUAGE sql;

-- A new district's id, as SCOPE_IDENTITY() gave it: decimal.
CREATE OR REPLACE FUNCTION usp_district_create(districtname text, parentdistrictid int) RETURNS numeric AS $$
    INSERT INTO district (districtname, parentdistrictid) VALUES ($1, $2) RETURNING districtid::numeric;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION usp_district_update(districtid int, districtname text, OUT rowcount int) AS $$
    WITH changed AS (UPDATE district d SET districtname = $2 WHERE d.districtid = $1 RETURNING 1) SELECT count(*)::int FROM changed;
$$ LANGUAGE sql;

-- -1 while it holds stations or districts, 1 when deleted, 0 otherwise (the default district).
CREATE OR REPLACE FUNCTION usp_district_delete(districtid int) RETURNS int AS $$
BEGIN
    IF EXISTS (SELECT 1 FROM station s WHERE s.districtid = $1) OR EXISTS (SELECT 1 FROM district d WHERE d.parentdistrictid = $1) THEN
        RETURN -1;
    END IF;
    DELETE FROM district d WHERE d.districtid = $1 AND d.parentdistrictid IS NOT NULL;
    RETURN CASE WHEN FOUND THEN 1 ELSE 0 END;
END
$$ LANGUAGE plpgsql;

-- Districts (id, parent or 0, name), stations (number, district, name), sensors (id, station number, name).
CREATE OR REPLACE FUNCTION usp_treeview_gettreeview() RETURNS SETOF refcursor AS $$
DECLARE districts refcursor := 'districts'; stations refcursor := 'stations'; sensors refcursor := 'sensors';
BEGIN
    OPEN districts FOR SELECT d.districtid, coalesce(d.parentdistrictid, 0), d.districtname FROM district d ORDER BY d.sort, d.districtid;
    RETURN NEXT districts;
    OPEN stations FOR SELECT s.stationsn, s.districtid, s.stationname FROM station s ORDER BY s.sort, s.stationsn;
    RETURN NEXT stations;
    OPEN sensors FOR SELECT r.sensorid, r.stationsn, r.sensorname FROM sensor r ORDER BY r.stationsn, r.sort, r.sensorid;
    RETURN NEXT sensors;
END
$$ LANGUAGE plpgsql;

-- Stations --------------------------------------------------------------------------------------

CREATE OR REPLACE FUNCTION usp_station_getall() RETURNS TABLE (stationid int, stationsn int, stationname text, equipmentname text,
        districtid int, postinterval int, collectinterval int, sort int, districtname text) AS $$
    SELECT s.stationid, s.stationsn, s.stationname, s.equipmentname, s.districtid, s.postinterval, s.collectinterval, s.sort, d.districtname
    FROM station s JOIN district d ON d.districtid = s.districtid ORDER BY s.sort, s.stationsn;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION usp_station_getbystationid(stationid int) RETURNS TABLE (stationid int, stationsn int, stationname text,
        equipmentname text, districtid int, postinterval int, collectinterval int, sort int, districtname text, longitude numeric, latitude numeric) AS $$
    SELECT s.stationid, s.stationsn, s.stationname, s.equipmentname, s.districtid, s.postinterval, s.collectinterval, s.sort, d.districtname,
           s.longitude, s.latitude
    FROM station s JOIN district d ON d.districtid = s.districtid WHERE s.stationid = $1;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION usp_station_delete(stationid int, OUT rowcount int) AS $$
    WITH gone AS (DELETE FROM station s WHERE s.stationid = $1 RETURNING 1) SELECT count(*)::int FROM gone;
$$ LANGUAGE sql;

-- -1 when the station number is taken, 1 when created.
CREATE OR REPLACE FUNCTION usp_station_create(stationsn int, stationname text, equipmentname text, districtid int,
        postinterval int, collectinterval int, longitude numeric, latitude numeric) RETURNS int AS $$
    WITH added AS (
        INSERT INTO station (stationsn, stationname, equipmentname, districtid, postinterval, collectinterval, longitude, latitude)
        VALUES ($1, $2, $3, $4, $5, $6, $7, $8) ON CONFLICT (stationsn) DO NOTHING RETURNING 1)
    SELECT coalesce((SELECT 1 FROM added), -1);
$$ LANGUAGE sql;

-- -1 when another station has the number, 1 when changed, 0 when there is no such station.
CREATE OR REPLACE FUNCTION usp_station_update(stationsn int, stationname text, equipmentname text, districtid int,
        postinterval int, collectinterval int, stationid int, longitude numeric, latitude numeric) RETURNS int AS $$
BEGIN
    IF EXISTS (SELECT 1 FROM station s WHERE s.stationsn = $1 AND s.stationid <> $7) THEN
        RETURN -1;
    END IF;
    UPDATE station s SET stationsn = $1, stationname = $2, equipmentname = $3, districtid = $4, postinterval = $5,
        collectinterval = $6, longitude = $8, latitude = $9 WHERE s.stationid = $7;
    RETURN CASE WHEN FOUND THEN 1 ELSE 0 END;
END
$$ LANGUAGE plpgsql;

-- Sensors ---------------------------------------------------------------------------------------

CREATE OR REPLACE FUNCTION usp_sensor_getbysensorid(sensorid int) RETURNS TABLE (sensorid int, sensorname text, channel text,
        stationsn int, unit text, sort int, stationname text) AS $$
    SELECT r.sensorid, r.sensorname, r.channel, r.stationsn, r.unit, r.sort, s.stationname
    FROM sensor r JOIN station s ON s.stationsn = r.stationsn WHERE r.sensorid = $1;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION usp_sensor_getsbystationsn(stationsn int) RETURNS TABLE (sensorid int, sensorname text, channel text,
        stationsn int, unit text, sort int, stationname text) AS $$
    SELECT r.sensorid, r.sensorname, r.channel, r.stationsn, r.unit, r.sort, s.stationname
    FROM sensor r JOIN station s ON s.stationsn = r.stationsn WHERE r.stationsn = $1 ORDER BY r.sort, r.sensorid;
$$ LANGUAGE sql;

-- 0 when deleted, -1 when there is no such sensor.
CREATE OR REPLACE FUNCTION usp_sensor_delete(sensorid int) RETURNS int AS $$
    WITH gone AS (DELETE FROM sensor r WHERE r.sensorid = $1 RETURNING 1) SELECT CASE WHEN EXISTS (SELECT 1 FROM gone) THEN 0 ELSE -1 END;
$$ LANGUAGE sql;

-- -1 when the station already has the channel, 1 when created.
CREATE OR REPLACE FUNCTION usp_sensor_create(sensorname text, channel text, stationsn int, unit text, sort int) RETURNS int AS $$
    WITH added AS (
        INSERT INTO sensor (sensorname, channel, stationsn, unit, sort) VALUES ($1, $2, $3, $4, $5)
        ON CONFLICT (stationsn, channel) DO NOTHING RETURNING 1)
    SELECT coalesce((SELECT 1 FROM added), -1);
$$ LANGUAGE sql;

-- -1 when another sensor of the station has the channel, 1 when changed, 0 when there is no such sensor.
CREATE OR REPLACE FUNCTION usp_sensor_update(sensorname text, channel text, stationsn int, unit text, sort int, sensorid int) RETURNS int AS $$
BEGIN
    IF EXISTS (SELECT 1 FROM sensor r WHERE r.stationsn = $3 AND r.channel = $2 AND r.sensorid <> $6) THEN
        RETURN -1;
    END IF;
    UPDATE sensor r SET sensorname = $1, channel = $2, stationsn = $3, unit = $4, sort = $5 WHERE r.sensorid = $6;
    RETURN CASE WHEN FOUND THEN 1 ELSE 0 END;
END
$$ LANGUAGE plpgsql;

-- Sets the time sensor of a cumulant (a P channel), or clears it when none is given.
-- -2 no such sensor, -1 itself, -3 no such parent, -4 not a cumulant, -5 parent not a cumulant, 1 done.
CREATE OR REPLACE FUNCTION usp_sensor_updateparentsensorid(sensorid int, parentsensorid int DEFAULT NULL) RETURNS int AS $$
DECLARE own text; parent text;
BEGIN
    SELECT r.channel INTO own FROM sensor r WHERE r.sensorid = $1;
    IF own IS NULL THEN RETURN -2; END IF;
    IF $2 = $1 THEN RETURN -1; END IF;
    IF $2 IS NOT NULL THEN
        SELECT r.channel INTO parent FROM sensor r WHERE r.sensorid = $2;
        IF parent IS NULL THEN RETURN -3; END IF;
    END IF;
    IF own NOT LIKE 'P%' THEN RETURN -4; END IF;
    IF parent NOT LIKE 'P%' THEN RETURN -5; END IF;
    UPDATE sensor r SET parentsensorid = $2 WHERE r.sensorid = $1;
    RETURN 1;
END
$$ LANGUAGE plpgsql;

-- Alarm settings --------------------------------------------------------------------------------

-- -1 when the sensor already has an alarm of this type, 1 when created.
CREATE OR REPLACE FUNCTION usp_alarmsetting_create(alarmname text, sensorid int, alarmtype smallint, litmitvalue float8) RETURNS int AS $$
    WITH added AS (
        INSERT INTO alarmsetting (alarmname, sensorid, alarmtype, litmitvalue) VALUES ($1, $2, $3, $4)
        ON CONFLICT (sensorid, alarmtype) DO NOTHING RETURNING 1)
    SELECT coalesce((SELECT 1 FROM added), -1);
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION usp_alarmsetting_delete(id int, OUT rowcount int) AS $$
    WITH gone AS (DELETE FROM alarmsetting a WHERE a.id = $1 RETURNING 1) SELECT count(*)::int FROM gone;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION usp_alarmsetting_getalarmsettingsbystationsn(stationsn int) RETURNS TABLE (id int, sensorname text,
        alarmtype smallint, litmitvalue float8, equipmentname text) AS $$
    SELECT a.id, r.sensorname, a.alarmtype, a.litmitvalue, s.equipmentname
    FROM alarmsetting a JOIN sensor r ON r.sensorid = a.sensorid JOIN station s ON s.stationsn = r.stationsn
    WHERE r.stationsn = $1 ORDER BY r.sort, a.id;
$$ LANGUAGE sql;

CREATE OR REPLACE FUNCTION usp_alarmsetting_getsbystationsn(stationsn int) RETURNS TABLE (alarmname text, alarmtype smallint,
        litmitvalue float8, channel text) AS $$
    SELECT a.alarmname, a.alarmtype, a.litmitvalue, r.channel
    FROM alarmsetting a JOIN sensor r ON r.sensorid = a.sensorid WHERE r.stationsn = $1;
$$ LANGUAGE sql;

-- Station data ----------------------------------------------------------------------------------

CREATE OR REPLACE FUNCTION usp_stationhistorydata_gettablestructure()
        RETURNS TABLE ("StationSN" int, "Channel" text, "Value" float8, "PostDateTime" timestamp) AS $$
    SELECT h.stationsn, h.channel::text, h.value, h.postdatetime FROM stationhistorydata h WHERE false;
$$ LANGUAGE sql;

-- The sensors of a table-valued queue ([[sensorid], ...]) in queue order, with their stations.
CREATE OR REPLACE FUNCTION queued_sensors(queryqueue jsonb) RETURNS TABLE (n bigint, sensorid int, sensorname text,
        channel text, unit text, stationsn int, stationname text) AS $$
    SELECT q.n, r.sensorid, r.sensorname, r.channel, r.unit, r.stationsn, s.stationname
    FROM jsonb_array_elements($1) WITH ORDINALITY AS q(e, n)
    JOIN sensor r ON r.sensorid = (q.e->>0)::int JOIN station s ON s.stationsn = r.stationsn;
$$ LANGUAGE sql;

-- Stations (number, name), then their sensors (channel, name, station number, unit).
CREATE OR REPLACE FUNCTION usp_logic_getstationnestedsensor() RETURNS SETOF refcursor AS $$
DECLARE stations refcursor := 'stations'; sensors refcursor := 'sensors';
BEGIN
    OPEN stations FOR SELECT s.stationsn, s.stationname FROM station s ORDER BY s.sort, s.stationsn;
    RETURN NEXT stations;
    OPEN sensors FOR SELECT r.channel, r.sensorname, r.stationsn, r.unit FROM sensor r ORDER BY r.stationsn, r.sort, r.sensorid;
    RETURN NEXT sensors;
END
$$ LANGUAGE plpgsql;

-- The report columns of the queued sensors (station, sensor id, channel, sensor, unit), then
-- (sensor id, time, channel, value) rows: how reports read a queue.
CREATE OR REPLACE FUNCTION report_columns(queryqueue jsonb) RETURNS refcursor AS $$
DECLARE columns refcursor := 'columns';
BEGIN
    OPEN columns FOR SELECT q.stationname, q.sensorid, q.channel, q.sensorname, q.unit FROM queued_sensors($1) q ORDER BY q.n;
    RETURN columns;
END
$$ LANGUAGE plpgsql;

-- Readings of the queued sensors in [from, to), each put at the start of its bucket of the given
-- minutes (none: at its own time), and reduced by how ('first', 'avg' or 'sum').
CREATE OR REPLACE FUNCTION report_values(queryqueue jsonb, fromtime timestamp, totime timestamp, bucket interval, how text) RETURNS refcursor AS $$
DECLARE readings refcursor := 'readings';
BEGIN
    OPEN readings FOR
        WITH placed AS (
            SELECT q.sensorid, q.channel, h.value, h.postdatetime,
                   CASE WHEN $4 IS NULL THEN h.postdatetime
                        ELSE $2 + floor(extract(epoch FROM h.postdatetime - $2) / extract(epoch FROM $4)) * $4 END AS mark
            FROM queued_sensors($1) q JOIN stationhistorydata h ON h.stationsn = q.stationsn AND h.channel = q.channel
            WHERE h.postdatetime >= $2 AND h.postdatetime < $3)
        SELECT p.sensorid, p.mark, p.channel,
               CASE $5 WHEN 'avg' THEN avg(p.value) WHEN 'sum' THEN sum(p.value)
                       ELSE (array_agg(p.value ORDER BY p.postdatetime))[1] END
        FROM placed p GROUP BY p.sensorid, p.mark, p.channel ORDER BY p.mark, p.sensorid;
    RETURN readings;
END
$$ LANGUAGE plpgsql;

-- The day's readings; the report keeps those on its interval marks.
CREATE OR REPLACE FUNCTION usp_logic_getdayreport(startdate timestamp, intervaltime int, queryqueue jsonb) RETURNS SETOF refcursor AS $$
    SELECT report_columns($3) UNION ALL SELECT report_values($3, $1, $1 + interval '1 day', NULL, 'first');
$$ LANGUAGE sql;

-- The average of each interval of the day.
CREATE OR REPLACE FUNCTION usp_logic_analogstatisticsbyday(startdate timestamp, intervaltime int, queryqueue jsonb) RETURNS SETOF refcursor AS $$
    SELECT report_columns($3) UNION ALL SELECT report_values($3, $1, $1 + interval '1 day', $2 * interval '1 minute', 'avg');
$$ LANGUAGE sql;

-- The sum of each interval of the day.
CREATE OR REPLACE FUNCTION usp_logic_cumulantdayreport(startdate timestamp, intervaltime int, queryqueue jsonb) RETURNS SETOF refcursor AS $$
    SELECT report_columns($3) UNION ALL SELECT report_values($3, $1, $1 + interval '1 day', $2 * interval '1 minute', 'sum');
$$ LANGUAGE sql;

-- The sum of each day of the month.
CREATE OR REPLACE FUNCTION usp_logic_cumulantmonthreport(querymonth timestamp, queryqueue jsonb) RETURNS SETOF refcursor AS $$
    SELECT report_columns($2) UNION ALL
    SELECT report_values($2, date_trunc('month', $1), date_trunc('month', $1) + interval '1 month', interval '1 day', 'sum');
$$ LANGUAGE sql;

-- Readings (station, time, channel, value) of the queued sensors in the period, then the curves
-- (station name, station, channel, sensor, unit).
CREATE OR REPLACE FUNCTION usp_logic_curveanalysis(startdatetime timestamp, enddatetime timestamp, queryqueue jsonb) RETURNS SETOF refcursor AS $$
DECLARE readings refcursor := 'readings'; curves refcursor := 'curves';
BEGIN
    OPEN readings FOR SELECT h.stationsn, h.postdatetime, h.channel::text, h.value
        FROM queued_sensors($3) q JOIN stationhistorydata h ON h.stationsn = q.stationsn AND h.channel = q.channel
        WHERE h.postdatetime BETWEEN $1 AND $2 ORDER BY h.postdatetime;
    RETURN NEXT readings;
    OPEN curves FOR SELECT q.stationname, q.stationsn, q.channel, q.sensorname, q.unit FROM queued_sensors($3) q ORDER BY q.n;
    RETURN NEXT curves;
END
$$ LANGUAGE plpgsql;

-- A cumulant and the sensors under it: the caption, the columns (sensor id, station, sensor, unit,
-- channel), and the hourly sums (hour, sum, sensor id, channel) of the day.
CREATE OR REPLACE FUNCTION usp_sensor_leakageanalysis(sensorid int, querydatetime timestamp) RETURNS SETOF refcursor AS $$
DECLARE caption refcursor := 'caption'; columns refcursor := 'columns'; sums refcursor := 'sums';
BEGIN
    OPEN caption FOR SELECT s.stationname, r.sensorname FROM sensor r JOIN station s ON s.stationsn = r.stationsn WHERE r.sensorid = $1;
    RETURN NEXT caption;
    OPEN columns FOR SELECT r.sensorid, s.stationname, r.sensorname, r.unit, r.channel
        FROM sensor r JOIN station s ON s.stationsn = r.stationsn WHERE r.sensorid = $1 OR r.parentsensorid = $1
        ORDER BY r.parentsensorid NULLS FIRST, r.sort, r.sensorid;
    RETURN NEXT columns;
    OPEN sums FOR SELECT extract(hour FROM h.postdatetime)::int, sum(h.value), r.sensorid, r.channel
        FROM sensor r JOIN stationhistorydata h ON h.stationsn = r.stationsn AND h.channel = r.channel
        WHERE (r.sensorid = $1 OR r.parentsensorid = $1) AND h.postdatetime >= date_trunc('day', $2) AND h.postdatetime < date_trunc('day', $2) + interval '1 day'
        GROUP BY 1, r.sensorid, r.channel;
    RETURN NEXT sums;
END
$$ LANGUAGE plpgsql;

-- Sensors that have a parent (id, name, channel, station, parent), then the parents (id, name, channel, station).
CREATE OR REPLACE FUNCTION usp_sensor_getsensorrelations() RETURNS SETOF refcursor AS $$
DECLARE children refcursor := 'children'; parents refcursor := 'parents';
BEGIN
    OPEN children FOR SELECT r.sensorid, r.sensorname, r.channel, s.stationname, r.parentsensorid
        FROM sensor r JOIN station s ON s.stationsn = r.stationsn WHERE r.parentsensorid IS NOT NULL ORDER BY r.sensorid;
    RETURN NEXT children;
    OPEN parents FOR SELECT r.sensorid, r.sensorname, r.channel, s.stationname
        FROM sensor r JOIN station s ON s.stationsn = r.stationsn
        WHERE EXISTS (SELECT 1 FROM sensor c WHERE c.parentsensorid = r.sensorid) ORDER BY r.sensorid;
    RETURN NEXT parents;
END
$$ LANGUAGE plpgsql;

CREATE OR REPLACE FUNCTION usp_station_getstationmap() RETURNS TABLE (stationsn int, stationname text, longitude numeric, latitude numeric) AS $$
    SELECT s.stationsn, s.stationname, s.longitude, s.latitude FROM station s ORDER BY s.sort, s.stationsn;
$$ LANGUAGE sql;

-- The station (number, name, intervals), then its sensors (channel, name, unit).
CREATE OR REPLACE FUNCTION usp_station_stationrealtimedatathead(stationsn int) RETURNS SETOF refcursor AS $$
DECLARE station refcursor := 'station'; sensors refcursor := 'sensors';
BEGIN
    OPEN station FOR SELECT s.stationsn, s.stationname, s.postinterval, s.collectinterval FROM station s WHERE s.stationsn = $1;
    RETURN NEXT station;
    OPEN sensors FOR SELECT r.channel, r.sensorname, r.unit FROM sensor r WHERE r.stationsn = $1 ORDER BY r.sort, r.sensorid;
    RETURN NEXT sensors;
END
$$ LANGUAGE plpgsql;

-- The station's name, its sensors (name, channel, unit), then its readings (time, channel, value) in the period.
CREATE OR REPLACE FUNCTION usp_stationhistorydata_getstationhistorydata(stationsn int, startdatetime timestamp, enddatetime timestamp)
        RETURNS SETOF refcursor AS $$
DECLARE station refcursor := 'station'; sensors refcursor := 'sensors'; readings refcursor := 'readings';
BEGIN
    OPEN station FOR SELECT s.stationname FROM station s WHERE s.stationsn = $1;
    RETURN NEXT station;
    OPEN sensors FOR SELECT r.sensorname, r.channel, r.unit FROM sensor r WHERE r.stationsn = $1 ORDER BY r.sort, r.sensorid;
    RETURN NEXT sensors;
    OPEN readings FOR SELECT h.postdatetime, h.channel::text, h.value FROM stationhistorydata h
        WHERE h.stationsn = $1 AND h.postdatetime BETWEEN $2 AND $3 ORDER BY h.postdatetime;
    RETURN NEXT readings;
END
$$ LANGUAGE plpgsql;

-- Concerned stations ----------------------------------------------------------------------------

-- The sensors (name, channel, unit, station) of the user's stations, then the stations (number, name, equipment).
CREATE OR REPLACE FUNCTION usp_concernedstation_gets(userid int) RETURNS SETOF refcursor AS $$
DECLARE sensors refcursor := 'sensors'; stations refcursor := 'stations';
BEGIN
    OPEN sensors FOR SELECT r.sensorname, r.channel, r.unit, r.stationsn
        FROM concernedstation c JOIN sensor r ON r.stationsn = c.stationsn WHERE c.userid = $1 ORDER BY r.sort, r.sensorid;
    RETURN NEXT sensors;
    OPEN stations FOR SELECT s.stationsn, s.stationname, s.equipmentname
        FROM concernedstation c JOIN station s ON s.stationsn = c.stationsn WHERE c.userid = $1 ORDER BY s.sort, s.stationsn;
    RETURN NEXT stations;
END
$$ LANGUAGE plpgsql;

CREATE OR REPLACE FUNCTION usp_concernedstation_delete(userid int, stationsn int, OUT rowcount int) AS $$
    WITH gone AS (DELETE FROM concernedstation c WHERE c.userid = $1 AND c.stationsn = $2 RETURNING 1) SELECT count(*)::int FROM gone;
$$ LANGUAGE sql;

-- Adds the [userid, stationsn] rows of stations that exist and are not yet concerned.
CREATE OR REPLACE FUNCTION usp_concernedstation_toggle(concernedstation jsonb, OUT rowcount int) AS $$
    WITH added AS (
        INSERT INTO concernedstation (userid, stationsn)
        SELECT DISTINCT (e->>0)::int, (e->>1)::int FROM jsonb_array_elements($1) e
        WHERE EXISTS (SELECT 1 FROM station s WHERE s.stationsn = (e->>1)::int)
        ON CONFLICT DO NOTHING RETURNING 1)
    SELECT count(*)::int FROM added;
$$ LANGUAGE sql;
