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
