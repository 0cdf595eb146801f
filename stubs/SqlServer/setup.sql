-- Stand-in for Microsoft SQL Server (stubs/SqlServer): what the MariaDB server needs before the
-- stand-in runs on it. Run by start.sh as MariaDB's root. The 'sa' login is made by start.sh.
CREATE DATABASE IF NOT EXISTS master;
CREATE DATABASE IF NOT EXISTS mssql;

-- PATINDEX(pattern, text): a LIKE pattern turned into a regular expression, 0 when not found.
DELIMITER //
DROP FUNCTION IF EXISTS mssql.patindex //
CREATE FUNCTION mssql.patindex(p LONGTEXT, s LONGTEXT) RETURNS INT DETERMINISTIC
BEGIN
  DECLARE i INT DEFAULT 1;
  DECLARE n INT;
  DECLARE c VARCHAR(1);
  DECLARE r LONGTEXT DEFAULT '';
  DECLARE inb INT DEFAULT 0;
  IF p IS NULL OR s IS NULL THEN RETURN NULL; END IF;
  IF LEFT(p, 1) = '%' THEN SET i = 2; ELSE SET r = '^'; END IF;
  SET n = CHAR_LENGTH(p);
  IF n >= i AND RIGHT(p, 1) = '%' THEN SET n = n - 1; END IF;
  WHILE i <= n DO
    SET c = SUBSTRING(p, i, 1);
    IF inb = 1 THEN
      IF c = ']' THEN SET inb = 0; END IF;
      SET r = CONCAT(r, IF(c = CHAR(92), CONCAT(CHAR(92), CHAR(92)), c));
    ELSEIF c = '[' THEN SET inb = 1; SET r = CONCAT(r, c);
    ELSEIF c = '%' THEN SET r = CONCAT(r, '.*');
    ELSEIF c = '_' THEN SET r = CONCAT(r, '.');
    ELSEIF LOCATE(c, CONCAT('.^$*+?(){}|', CHAR(92))) > 0 THEN SET r = CONCAT(r, CHAR(92), c);
    ELSE SET r = CONCAT(r, c);
    END IF;
    SET i = i + 1;
  END WHILE;
  IF RIGHT(p, 1) <> '%' OR CHAR_LENGTH(p) = 1 AND LEFT(p, 1) <> '%' THEN SET r = CONCAT(r, '$'); END IF;
  RETURN REGEXP_INSTR(s, r);
END //

-- IS_SRVROLEMEMBER(role) for the caller: sysadmin = SUPER, dbcreator = CREATE,
-- securityadmin = CREATE USER; NULL for a role it does not know.
DROP FUNCTION IF EXISTS mssql.is_srvrolemember //
CREATE FUNCTION mssql.is_srvrolemember(role VARCHAR(128)) RETURNS INT SQL SECURITY INVOKER
BEGIN
  DECLARE priv VARCHAR(64);
  SET priv = CASE LOWER(role) WHEN 'sysadmin' THEN 'SUPER' WHEN 'dbcreator' THEN 'CREATE'
                              WHEN 'securityadmin' THEN 'CREATE USER' ELSE NULL END;
  IF priv IS NULL THEN RETURN NULL; END IF;
  RETURN (SELECT COUNT(*) > 0 FROM information_schema.USER_PRIVILEGES
          WHERE PRIVILEGE_TYPE = priv
            AND GRANTEE = CONCAT('''', SUBSTRING_INDEX(CURRENT_USER(), '@', 1), '''@''',
                                 SUBSTRING_INDEX(CURRENT_USER(), '@', -1), ''''));
END //
DELIMITER ;

GRANT EXECUTE ON mssql.* TO PUBLIC;

-- Every SQL Server login may open master.
GRANT SELECT ON master.* TO PUBLIC;
