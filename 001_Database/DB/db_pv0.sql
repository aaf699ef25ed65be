-- Drives, folders, persons, shutdown times and options.
CREATE TABLE IF NOT EXISTS dbo_drive (hashHdd TEXT, physicalSignature TEXT, physicalSerial TEXT, logicalVolSerial TEXT, volumeName TEXT, size TEXT, model TEXT, serial TEXT, isNetDrive TEXT);
CREATE TABLE IF NOT EXISTS dbo_directory (hashHdd TEXT, subPath TEXT, doOnlineMatching TEXT);
CREATE TABLE IF NOT EXISTS dbo_person (person_id INTEGER PRIMARY KEY AUTOINCREMENT, source TEXT, source_id TEXT, name TEXT, imagePath TEXT);
CREATE TABLE IF NOT EXISTS dbo_shutdown (monday TEXT, tuesday TEXT, wednesday TEXT, thursday TEXT, friday TEXT, saturday TEXT, sunday TEXT);
CREATE TABLE IF NOT EXISTS dbo_finalOption (name TEXT, val TEXT);
