-- Known files and drive patterns. DboPatternDrive comes last: SQLiteDatabase runs these scripts
-- until it exists.
CREATE TABLE IF NOT EXISTS DboFile (hash TEXT, md5 TEXT);
CREATE TABLE IF NOT EXISTS DboPatternDrive (hashHdd TEXT);
