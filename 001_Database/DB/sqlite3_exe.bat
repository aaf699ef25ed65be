@sqlite3 %1 < %2
