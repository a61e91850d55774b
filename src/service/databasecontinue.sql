-- Scripts that follow database.sql on every version change. Nothing to add yet; its SHA-256
-- is stored as the named value DB_VERSION, so any edit here makes the next start run both again.
SELECT 1
GO
