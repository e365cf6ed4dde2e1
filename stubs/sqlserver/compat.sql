-- SQL Server's stand-in for this project (PostgreSQL + the rewrites in proxy.py); not part of the product.
-- The T-SQL functions and operators the service's statements use, as plain PostgreSQL objects.
-- Load it into the database as the database's owner (it sets the database's search_path); re-runnable:
--   PGPASSWORD=wms psql -h 127.0.0.1 -U wms -d wms -v ON_ERROR_STOP=1 -f stubs/sqlserver/compat.sql

-- T-SQL's dbo schema: tables and dbo.x functions live there, compat objects in public; both on the path.
SET client_min_messages = warning;
CREATE SCHEMA IF NOT EXISTS dbo;
DO $$ BEGIN EXECUTE format('ALTER DATABASE %I SET search_path = dbo, public', current_database()); END $$;

-- dates
CREATE OR REPLACE FUNCTION public.getdate() RETURNS timestamp LANGUAGE sql STABLE
  AS $$ SELECT statement_timestamp()::timestamp(3) $$;
CREATE OR REPLACE FUNCTION public.getutcdate() RETURNS timestamp LANGUAGE sql STABLE
  AS $$ SELECT (statement_timestamp() AT TIME ZONE 'UTC')::timestamp(3) $$;
CREATE OR REPLACE FUNCTION public.year(timestamp) RETURNS int LANGUAGE sql IMMUTABLE
  AS $$ SELECT extract(year FROM $1)::int $$;
CREATE OR REPLACE FUNCTION public.month(timestamp) RETURNS int LANGUAGE sql IMMUTABLE
  AS $$ SELECT extract(month FROM $1)::int $$;
CREATE OR REPLACE FUNCTION public.day(timestamp) RETURNS int LANGUAGE sql IMMUTABLE
  AS $$ SELECT extract(day FROM $1)::int $$;
CREATE OR REPLACE FUNCTION public.year(text) RETURNS int LANGUAGE sql STABLE AS $$ SELECT year($1::timestamp) $$;
CREATE OR REPLACE FUNCTION public.month(text) RETURNS int LANGUAGE sql STABLE AS $$ SELECT month($1::timestamp) $$;
CREATE OR REPLACE FUNCTION public.day(text) RETURNS int LANGUAGE sql STABLE AS $$ SELECT day($1::timestamp) $$;

-- the unit word of DATEADD/DATEDIFF/DATEPART (the proxy quotes it) -> one name
CREATE OR REPLACE FUNCTION public.tsql_unit(text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE lower($1)
    WHEN 'yy' THEN 'year' WHEN 'yyyy' THEN 'year' WHEN 'qq' THEN 'quarter' WHEN 'q' THEN 'quarter'
    WHEN 'mm' THEN 'month' WHEN 'm' THEN 'month' WHEN 'dy' THEN 'dayofyear' WHEN 'y' THEN 'dayofyear'
    WHEN 'dd' THEN 'day' WHEN 'd' THEN 'day' WHEN 'wk' THEN 'week' WHEN 'ww' THEN 'week'
    WHEN 'dw' THEN 'weekday' WHEN 'w' THEN 'weekday' WHEN 'hh' THEN 'hour' WHEN 'mi' THEN 'minute'
    WHEN 'n' THEN 'minute' WHEN 'ss' THEN 'second' WHEN 's' THEN 'second' WHEN 'ms' THEN 'millisecond'
    ELSE lower($1) END $$;

CREATE OR REPLACE FUNCTION public.dateadd(text, float8, timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE tsql_unit($1)
    WHEN 'quarter' THEN $3 + trunc($2) * interval '3 months'
    WHEN 'week' THEN $3 + trunc($2) * interval '7 days'
    WHEN 'dayofyear' THEN $3 + trunc($2) * interval '1 day'
    WHEN 'weekday' THEN $3 + trunc($2) * interval '1 day'
    ELSE $3 + trunc($2) * ('1 ' || tsql_unit($1))::interval END $$;
CREATE OR REPLACE FUNCTION public.dateadd(text, float8, text) RETURNS timestamp LANGUAGE sql STABLE
  AS $$ SELECT dateadd($1, $2, $3::timestamp) $$;

-- DATEDIFF counts the unit's boundaries crossed (SQL Server's semantics; weeks start on Sunday)
CREATE OR REPLACE FUNCTION public.datediff(text, timestamp, timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS $$
  SELECT (CASE tsql_unit($1)
    WHEN 'year' THEN extract(year FROM $3) - extract(year FROM $2)
    WHEN 'quarter' THEN (extract(year FROM $3) * 4 + extract(quarter FROM $3))
                      - (extract(year FROM $2) * 4 + extract(quarter FROM $2))
    WHEN 'month' THEN (extract(year FROM $3) * 12 + extract(month FROM $3))
                    - (extract(year FROM $2) * 12 + extract(month FROM $2))
    WHEN 'week' THEN (($3::date - extract(dow FROM $3)::int) - ($2::date - extract(dow FROM $2)::int)) / 7
    WHEN 'hour' THEN extract(epoch FROM date_trunc('hour', $3) - date_trunc('hour', $2)) / 3600
    WHEN 'minute' THEN extract(epoch FROM date_trunc('minute', $3) - date_trunc('minute', $2)) / 60
    WHEN 'second' THEN extract(epoch FROM date_trunc('second', $3) - date_trunc('second', $2))
    WHEN 'millisecond' THEN extract(epoch FROM date_trunc('milliseconds', $3) - date_trunc('milliseconds', $2)) * 1000
    ELSE $3::date - $2::date END)::int $$;
CREATE OR REPLACE FUNCTION public.datediff(text, text, text) RETURNS int LANGUAGE sql STABLE
  AS $$ SELECT datediff($1, $2::timestamp, $3::timestamp) $$;
CREATE OR REPLACE FUNCTION public.datediff(text, timestamp, text) RETURNS int LANGUAGE sql STABLE
  AS $$ SELECT datediff($1, $2, $3::timestamp) $$;
CREATE OR REPLACE FUNCTION public.datediff(text, text, timestamp) RETURNS int LANGUAGE sql STABLE
  AS $$ SELECT datediff($1, $2::timestamp, $3) $$;

-- DATEPART (weekday: Sunday = 1, as SQL Server's default DATEFIRST 7; week: the week of the year from 1)
CREATE OR REPLACE FUNCTION public.datepart(text, timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS $$
  SELECT (CASE tsql_unit($1)
    WHEN 'dayofyear' THEN extract(doy FROM $2)
    WHEN 'weekday' THEN extract(dow FROM $2) + 1
    WHEN 'week' THEN (extract(doy FROM $2)::int + extract(dow FROM date_trunc('year', $2))::int - 1) / 7 + 1
    WHEN 'millisecond' THEN extract(milliseconds FROM $2)::int % 1000
    ELSE floor(date_part(tsql_unit($1), $2)) END)::int $$;
CREATE OR REPLACE FUNCTION public.datepart(text, text) RETURNS int LANGUAGE sql STABLE
  AS $$ SELECT datepart($1, $2::timestamp) $$;

-- timestamp +/- a number of days (getdate() - 15)
CREATE OR REPLACE FUNCTION public.tsql_ts_add(timestamp, float8) RETURNS timestamp LANGUAGE sql IMMUTABLE
  AS $$ SELECT $1 + $2 * interval '1 day' $$;
CREATE OR REPLACE FUNCTION public.tsql_ts_sub(timestamp, float8) RETURNS timestamp LANGUAGE sql IMMUTABLE
  AS $$ SELECT $1 - $2 * interval '1 day' $$;
DROP OPERATOR IF EXISTS public.+ (timestamp, float8);
DROP OPERATOR IF EXISTS public.- (timestamp, float8);
CREATE OPERATOR public.+ (LEFTARG = timestamp, RIGHTARG = float8, FUNCTION = public.tsql_ts_add);
CREATE OPERATOR public.- (LEFTARG = timestamp, RIGHTARG = float8, FUNCTION = public.tsql_ts_sub);

-- CONVERT(varchar(n), x, style): the proxy writes CAST(tsql_fmt(x, style) AS varchar(n))
CREATE OR REPLACE FUNCTION public.tsql_fmt(timestamp, int) RETURNS text LANGUAGE sql STABLE AS $$
  SELECT to_char($1, CASE $2
    WHEN 1 THEN 'MM/DD/YY' WHEN 101 THEN 'MM/DD/YYYY' WHEN 2 THEN 'YY.MM.DD' WHEN 102 THEN 'YYYY.MM.DD'
    WHEN 3 THEN 'DD/MM/YY' WHEN 103 THEN 'DD/MM/YYYY' WHEN 4 THEN 'DD.MM.YY' WHEN 104 THEN 'DD.MM.YYYY'
    WHEN 5 THEN 'DD-MM-YY' WHEN 105 THEN 'DD-MM-YYYY' WHEN 10 THEN 'MM-DD-YY' WHEN 110 THEN 'MM-DD-YYYY'
    WHEN 11 THEN 'YY/MM/DD' WHEN 111 THEN 'YYYY/MM/DD' WHEN 12 THEN 'YYMMDD' WHEN 112 THEN 'YYYYMMDD'
    WHEN 8 THEN 'HH24:MI:SS' WHEN 108 THEN 'HH24:MI:SS' WHEN 24 THEN 'HH24:MI:SS' WHEN 114 THEN 'HH24:MI:SS:MS'
    WHEN 20 THEN 'YYYY-MM-DD HH24:MI:SS' WHEN 120 THEN 'YYYY-MM-DD HH24:MI:SS' WHEN 23 THEN 'YYYY-MM-DD'
    WHEN 21 THEN 'YYYY-MM-DD HH24:MI:SS.MS' WHEN 121 THEN 'YYYY-MM-DD HH24:MI:SS.MS'
    WHEN 25 THEN 'YYYY-MM-DD HH24:MI:SS.MS' WHEN 126 THEN 'YYYY-MM-DD"T"HH24:MI:SS.MS'
    WHEN 127 THEN 'YYYY-MM-DD"T"HH24:MI:SS.MS'
    ELSE 'Mon DD YYYY HH12:MIAM' END) $$;
CREATE OR REPLACE FUNCTION public.tsql_fmt(text, int) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT $1 $$;
CREATE OR REPLACE FUNCTION public.tsql_fmt(numeric, int) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT $1::text $$;
CREATE OR REPLACE FUNCTION public.tsql_fmt(float8, int) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT $1::text $$;
CREATE OR REPLACE FUNCTION public.tsql_fmt(bigint, int) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT $1::text $$;
CREATE OR REPLACE FUNCTION public.tsql_fmt(uuid, int) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT upper($1::text) $$;

-- strings
CREATE OR REPLACE FUNCTION public.len(text) RETURNS int LANGUAGE sql IMMUTABLE
  AS $$ SELECT length(rtrim($1, ' ')) $$;
CREATE OR REPLACE FUNCTION public.len(numeric) RETURNS int LANGUAGE sql IMMUTABLE
  AS $$ SELECT length($1::text) $$;
CREATE OR REPLACE FUNCTION public.charindex(text, text) RETURNS int LANGUAGE sql IMMUTABLE
  AS $$ SELECT strpos($2, $1) $$;
CREATE OR REPLACE FUNCTION public.charindex(text, text, int) RETURNS int LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN strpos(substr($2, greatest($3, 1)), $1) = 0 THEN 0
              ELSE strpos(substr($2, greatest($3, 1)), $1) + greatest($3, 1) - 1 END $$;
CREATE OR REPLACE FUNCTION public.replicate(text, int) RETURNS text LANGUAGE sql IMMUTABLE
  AS $$ SELECT repeat($1, $2) $$;
CREATE OR REPLACE FUNCTION public.space(int) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT repeat(' ', $1) $$;
CREATE OR REPLACE FUNCTION public.stuff(text, int, int, text) RETURNS text LANGUAGE sql IMMUTABLE
  AS $$ SELECT CASE WHEN $2 BETWEEN 1 AND length($1) THEN overlay($1 PLACING coalesce($4, '') FROM $2 FOR $3) END $$;
-- PATINDEX('%pat%', s): the LIKE pattern (%, _, [..]) as a regular expression
CREATE OR REPLACE FUNCTION public.patindex(text, text) RETURNS int LANGUAGE sql IMMUTABLE AS $$
  SELECT regexp_instr($2, CASE WHEN left($1, 1) = '%' THEN '' ELSE '^' END
    || replace(replace(regexp_replace(trim(BOTH '%' FROM $1), '([.^$*+?(){}|\\])', '\\\1', 'g'), '%', '.*'), '_', '.')
    || CASE WHEN right($1, 1) = '%' THEN '' ELSE '$' END) $$;
CREATE OR REPLACE FUNCTION public.isnumeric(text) RETURNS int LANGUAGE sql IMMUTABLE
  AS $$ SELECT CASE WHEN $1 ~ '^\s*[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?\s*$' THEN 1 ELSE 0 END $$;
CREATE OR REPLACE FUNCTION public.isnumeric(numeric) RETURNS int LANGUAGE sql IMMUTABLE AS $$ SELECT 1 $$;

-- numbers and ids
CREATE OR REPLACE FUNCTION public.round(float8, int) RETURNS float8 LANGUAGE sql IMMUTABLE
  AS $$ SELECT round($1::numeric, $2)::float8 $$;
CREATE OR REPLACE FUNCTION public.round(numeric, int, int) RETURNS numeric LANGUAGE sql IMMUTABLE
  AS $$ SELECT CASE WHEN $3 = 0 THEN round($1, $2) ELSE trunc($1, $2) END $$;
CREATE OR REPLACE FUNCTION public.newid() RETURNS uuid LANGUAGE sql VOLATILE AS $$ SELECT gen_random_uuid() $$;
-- OBJECT_ID(name[, type]): not null when the table (or other relation) exists
CREATE OR REPLACE FUNCTION public.object_id(text, text DEFAULT NULL) RETURNS bigint LANGUAGE sql STABLE
  AS $$ SELECT to_regclass(lower(replace(replace($1, '[', ''), ']', '')))::oid::bigint $$;

-- '+' on text: concatenation; text + number: T-SQL converts the text to a number
CREATE OR REPLACE FUNCTION public.tsql_text_num(text, numeric) RETURNS numeric LANGUAGE sql IMMUTABLE
  AS $$ SELECT $1::numeric + $2 $$;
CREATE OR REPLACE FUNCTION public.tsql_num_text(numeric, text) RETURNS numeric LANGUAGE sql IMMUTABLE
  AS $$ SELECT $1 + $2::numeric $$;
DROP OPERATOR IF EXISTS public.+ (text, text);
DROP OPERATOR IF EXISTS public.+ (text, numeric);
DROP OPERATOR IF EXISTS public.+ (numeric, text);
CREATE OPERATOR public.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = pg_catalog.textcat);
CREATE OPERATOR public.+ (LEFTARG = text, RIGHTARG = numeric, FUNCTION = public.tsql_text_num);
CREATE OPERATOR public.+ (LEFTARG = numeric, RIGHTARG = text, FUNCTION = public.tsql_num_text);

-- comparisons T-SQL makes by converting the text side: text vs integer/numeric, text vs timestamp
DO $$
DECLARE op text; nm text; l text; r text; c text; fn text;
BEGIN
  FOR op, nm IN VALUES ('=', 'eq'), ('<>', 'ne'), ('<', 'lt'), ('>', 'gt'), ('<=', 'le'), ('>=', 'ge') LOOP
    FOR l, r, c IN VALUES ('text', 'integer', 'numeric'), ('integer', 'text', 'numeric'),
                          ('text', 'numeric', 'numeric'), ('numeric', 'text', 'numeric'),
                          ('text', 'timestamp', 'timestamp'), ('timestamp', 'text', 'timestamp') LOOP
      fn := format('public.tsql_%s_%s_%s', nm, l, r);
      EXECUTE format('CREATE OR REPLACE FUNCTION %s(%s, %s) RETURNS boolean LANGUAGE sql STABLE '
                     'AS $f$ SELECT $1::%s %s $2::%s $f$', fn, l, r, c, op, c);
      EXECUTE format('DROP OPERATOR IF EXISTS public.%s (%s, %s)', op, l, r);
      EXECUTE format('CREATE OPERATOR public.%s (LEFTARG = %s, RIGHTARG = %s, FUNCTION = %s)', op, l, r, fn);
    END LOOP;
  END LOOP;
END $$;

-- assignments T-SQL converts implicitly: text into a number or date column
DO $$
DECLARE s text; t text;
BEGIN
  FOR s, t IN SELECT a, b FROM unnest(ARRAY['text', 'character varying']) a,
                               unnest(ARRAY['numeric', 'integer', 'smallint', 'bigint', 'timestamp without time zone']) b LOOP
    IF NOT EXISTS (SELECT 1 FROM pg_cast WHERE castsource = s::regtype AND casttarget = t::regtype) THEN
      EXECUTE format('CREATE CAST (%s AS %s) WITH INOUT AS ASSIGNMENT', s, t);
    END IF;
  END LOOP;
END $$;
-- ISDATE(s): 1 when s reads as a date/time, else 0
CREATE OR REPLACE FUNCTION public.isdate(text) RETURNS int LANGUAGE plpgsql STABLE AS $$
  BEGIN PERFORM $1::timestamp; RETURN 1; EXCEPTION WHEN others THEN RETURN 0; END $$;

-- dbo.split(list, separator): the table function the code selects from (one column a per item)
CREATE OR REPLACE FUNCTION dbo.split(text, text) RETURNS TABLE(a text) LANGUAGE sql IMMUTABLE
  AS $$ SELECT string_to_table($1, $2) $$;

-- SQL Server's old catalog views (sysobjects, syscolumns, systypes) over the dbo schema, as DBTools reads
-- them; names compare case-insensitively (citext) as under SQL Server's default collation; colstat 1: identity
CREATE EXTENSION IF NOT EXISTS citext SCHEMA public;
CREATE OR REPLACE VIEW public.sysobjects AS
  SELECT c.oid::int AS id, c.relname::citext AS name, (CASE c.relkind WHEN 'v' THEN 'V' ELSE 'U' END)::varchar AS xtype
  FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace WHERE n.nspname = 'dbo' AND c.relkind IN ('r', 'v');
CREATE OR REPLACE VIEW public.syscolumns AS
  SELECT a.attrelid::int AS id, a.attname::citext AS name, a.attnum::int AS colid, a.atttypid::int AS xusertype,
    (CASE WHEN a.atttypid = 'numeric'::regtype THEN ((a.atttypmod - 4) >> 16) & 65535
          WHEN a.atttypmod > 4 THEN a.atttypmod - 4 WHEN a.atttypid = 'int4'::regtype THEN 10
          WHEN a.atttypid = 'float8'::regtype THEN 53 ELSE -1 END)::int AS prec,
    (CASE WHEN a.atttypid = 'numeric'::regtype THEN (a.atttypmod - 4) & 65535 ELSE 0 END)::int AS scale,
    (CASE WHEN a.attidentity <> '' OR pg_get_expr(d.adbin, d.adrelid) LIKE 'nextval%' THEN 1 ELSE 0 END)::int AS colstat
  FROM pg_attribute a LEFT JOIN pg_attrdef d ON d.adrelid = a.attrelid AND d.adnum = a.attnum
  WHERE a.attnum > 0 AND NOT a.attisdropped;
CREATE OR REPLACE VIEW public.systypes AS
  SELECT t.oid::int AS xusertype, (CASE t.typname WHEN 'int4' THEN 'int' WHEN 'int2' THEN 'smallint' WHEN 'int8' THEN 'bigint'
    WHEN 'numeric' THEN 'decimal' WHEN 'timestamp' THEN 'datetime' WHEN 'bpchar' THEN 'char' WHEN 'float8' THEN 'float'
    WHEN 'text' THEN 'varchar' ELSE t.typname END)::varchar AS name
  FROM pg_type t;
