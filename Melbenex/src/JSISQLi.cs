/*
 * Gives script callers SQLite access through named connections kept in dbs, keyed by lowercased
 * id, with a null id mapped to "DEFAULT". open or connect must run first, since every query helper
 * fetches its connection through Connection, which throws for unknown ids. execute lazily starts
 * one transaction per connection, and commit or rollback end it; the read helpers and executes
 * only join a transaction that already exists. Each public method given a callback calls itself
 * again without it via A.Helper.RunOnSafeThread, returns a placeholder, and hands the real result
 * to callback.Invoke.
 */
using System;
using System.Collections.Generic;

namespace Melbenex
{
    public class JSISQLi : JSIModule
    {
        public JSISQLi(IWebView webView) : base(webView) { }

        /// <summary>
        /// Transactions are disposed before their connections close. Close failures are swallowed
        /// so one bad connection does not stop the rest.
        /// </summary>
        ~JSISQLi()
        {
            foreach (var val in transactions)
                val.Value.Dispose();

            foreach (var val in dbs)
                try { val.Value.Close(); } catch { }
        }







        /// <summary>
        /// Holds open connections by id; an entry exists only after a successful open.
        /// </summary>
        IDictionary<string, Microsoft.Data.Sqlite.SqliteConnection> dbs = new System.Collections.Generic.Dictionary<string, Microsoft.Data.Sqlite.SqliteConnection>();
        /// <summary>
        /// Holds at most one pending transaction per connection id, created by GrantTransaction and
        /// removed by DeleteTransaction.
        /// </summary>
        IDictionary<string, Microsoft.Data.Sqlite.SqliteTransaction> transactions = new System.Collections.Generic.Dictionary<string, Microsoft.Data.Sqlite.SqliteTransaction>();


        Microsoft.Data.Sqlite.SqliteConnection Connection(string connectionId)
        {
            // Passing "DEFAULT" explicitly gives "default", which is a different key from the one
            // a null id maps to.
            string id = connectionId?.ToLower() ?? "DEFAULT";
            if (!dbs.ContainsKey(id)) throw new Exception("Connection does not exist. Open it before interact");
            return dbs[id];
        }

        Microsoft.Data.Sqlite.SqliteTransaction Transaction(string connectionId)
        {
            string id = connectionId?.ToLower() ?? "DEFAULT";
            // Having no transaction yields null, and the callers pass that straight into
            // SqliteCommand.
            if (!transactions.ContainsKey(id)) return null;
            return transactions[id];
        }

        void GrantTransaction(string connectionId = null, bool grantNew = false)
        {
            string id = connectionId?.ToLower() ?? "DEFAULT";
            // With grantNew, any existing transaction is disposed first; otherwise an existing one
            // is kept and nothing new begins.
            if (grantNew) DeleteTransaction(connectionId);
            else if (transactions.ContainsKey(id)) return;
            // Throws through Connection when the id was never opened.
            transactions[id] = Connection(connectionId).BeginTransaction();
        }

        void DeleteTransaction(string connectionId = null)
        {
            string id = connectionId?.ToLower() ?? "DEFAULT";
            if (transactions.ContainsKey(id))
            {
                // Disposing a transaction that was not committed rolls its changes back.
                transactions[id].Dispose();
                transactions.Remove(id);
            }
        }






        public bool open(string file, JavascriptCallback callback = null, string connectionId = null)
        {
            // For example, open("app.db") becomes connect("Data Source=app.db").
            return connect("Data Source=" + file, callback, connectionId);
        }




        public bool connect(string connectionString, JavascriptCallback callback = null, string connectionId = null)
        {
            if (callback != null) { A.Helper.RunOnSafeThread(() => { callback?.Invoke(connect(connectionString, null, connectionId)); }); return false; }

            return A.Helper.RunOnAwaitedTask(async () =>
            {
                string id = connectionId?.ToLower() ?? "DEFAULT";
                if (dbs.ContainsKey(id))
                {
                    // With the same connection string, the existing connection is reused and true
                    // is returned without reopening.
                    if (Connection(connectionId).ConnectionString == connectionString) return true;

                    // else try conect by close connection and re-connect
                    close(connectionId);
                }

                // Any previous connection under this id was closed above, along with any
                // uncommitted transaction. A failed open leaves no entry in dbs.
                var db = new Microsoft.Data.Sqlite.SqliteConnection(connectionString);
                await db.OpenAsync();

                if (db.Handle == null) return false;

                dbs[id] = db;
                return db.Handle != null;
            });
        }



        public void close(string connectionId = null)
        {
            string id = connectionId?.ToLower() ?? "DEFAULT";
            if (!dbs.ContainsKey(id))
                return;

            // The transaction is disposed first, rolling back uncommitted work from execute,
            // before the connection closes.
            DeleteTransaction(connectionId);
            Connection(connectionId).Close();
            dbs.Remove(id);
        }





        public bool commit(string connectionId = null)
        {
            var t = Transaction(connectionId);
            // Returns false when nothing opened a transaction, for example when only reads ran
            // since the last commit.
            if (t == null) return false;
            t.Commit();
            // Removing the transaction lets the next execute begin a fresh one.
            DeleteTransaction(connectionId);
            return true;
        }

        public bool rollback(string connectionId = null)
        {
            var t = Transaction(connectionId);
            if (t == null) return false;
            t.Rollback();
            // As with commit, the slot is cleared for the next execute.
            DeleteTransaction(connectionId);
            return true;
        }




        public int execute(string queryString, JavascriptCallback callback = null, string connectionId = null)
        {
            // With a callback, -1 comes back at once and the row count arrives through
            // callback.Invoke.
            if (callback != null) { A.Helper.RunOnSafeThread(() => { callback?.Invoke(execute(queryString, null, connectionId)); }); return -1; }

            return A.Helper.RunOnAwaitedTask(async () =>
            {
                // Ensures a transaction exists, so changes stay pending until commit or rollback,
                // or are rolled back by close.
                GrantTransaction(connectionId);
                return await new Microsoft.Data.Sqlite.SqliteCommand(queryString, Connection(connectionId), Transaction(connectionId)).ExecuteNonQueryAsync();
            });
        }


        public int executes(System.Collections.Generic.List<string> queries, JavascriptCallback callback = null, string connectionId = null)
        {
            if (callback != null) { A.Helper.RunOnSafeThread(() => { callback?.Invoke(executes(queries, null, connectionId)); }); return 0; }

            return A.Helper.RunOnAwaitedTask(async () =>
            {
                int result = 0;
                foreach (var queryString in queries)
                    result += await new Microsoft.Data.Sqlite.SqliteCommand(queryString, Connection(connectionId), Transaction(connectionId)).ExecuteNonQueryAsync();
                return result;
            });
        }




        public object scalar(string queryString, JavascriptCallback callback = null, string connectionId = null)
        {
            if (callback != null) { A.Helper.RunOnSafeThread(() => { callback?.Invoke(scalar(queryString, null, connectionId)); }); return null; }

            return A.Helper.RunOnAwaitedTask(async () =>
            {
                var transaction = Transaction(connectionId);
                // Returns the first column of the first row, or null when the query returns no
                // rows.
                return await new Microsoft.Data.Sqlite.SqliteCommand(queryString, Connection(connectionId), transaction).ExecuteScalarAsync();
            });
        }



        public System.Collections.Generic.IDictionary<string, object> scalars(System.Collections.Generic.IDictionary<string, string> queriesList, JavascriptCallback callback = null, string connectionId = null)
        {
            if (callback != null) { A.Helper.RunOnSafeThread(() => { callback?.Invoke(scalars(queriesList, null, connectionId)); }); return null; }

            return A.Helper.RunOnAwaitedTask(async () =>
            {
                var transaction = Transaction(connectionId);
                System.Collections.Generic.IDictionary<string, object> result = new System.Collections.Generic.Dictionary<string, object>();
                foreach (var val in queriesList)
                    result[val.Key] = await new Microsoft.Data.Sqlite.SqliteCommand(val.Value, Connection(connectionId), transaction).ExecuteScalarAsync();
                return result;
            });
        }






        public System.Collections.Generic.List<System.Collections.Generic.IDictionary<string, object>> query(string queryString, JavascriptCallback callback = null, string connectionId = null)
        {
            if (callback != null) { A.Helper.RunOnSafeThread(() => { callback?.Invoke(query(queryString, null, connectionId)); }); return null; }

            return A.Helper.RunOnAwaitedTask(async () =>
            {
                var transaction = Transaction(connectionId);
                // The command and reader are disposed only after ProcessQueryResult has read every
                // row into memory.
                using var command = new Microsoft.Data.Sqlite.SqliteCommand(queryString, Connection(connectionId), transaction);
                using var reader = await command.ExecuteReaderAsync();
                return ProcessQueryResult(reader);
            });
        }




        public System.Collections.Generic.IDictionary<string, System.Collections.Generic.List<System.Collections.Generic.IDictionary<string, object>>> queries(System.Collections.Generic.IDictionary<string, string> queriesList, JavascriptCallback callback = null, string connectionId = null)
        {
            if (callback != null) { A.Helper.RunOnSafeThread(() => { callback?.Invoke(queries(queriesList, null, connectionId)); }); return null; }

            return A.Helper.RunOnAwaitedTask(async () =>
            {
                var transaction = Transaction(connectionId);
                System.Collections.Generic.IDictionary<string, System.Collections.Generic.List<System.Collections.Generic.IDictionary<string, object>>> result = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<System.Collections.Generic.IDictionary<string, object>>>();
                foreach (var val in queriesList)
                {
                    // Each reader is disposed at the end of its iteration, before the next query
                    // runs.
                    using var command = new Microsoft.Data.Sqlite.SqliteCommand(val.Value, Connection(connectionId), transaction);
                    using var reader = await command.ExecuteReaderAsync();
                    result[val.Key] = ProcessQueryResult(reader);
                }
                return result;
            });
        }







        /// <summary>
        /// Turns each row into a dictionary from column name to value, in read order. SQL NULL
        /// arrives as DBNull.Value.
        /// </summary>
        private System.Collections.Generic.List<System.Collections.Generic.IDictionary<string, object>> ProcessQueryResult(Microsoft.Data.Sqlite.SqliteDataReader reader)
        {
            System.Collections.Generic.List<System.Collections.Generic.IDictionary<string, object>> result = new System.Collections.Generic.List<System.Collections.Generic.IDictionary<string, object>>();
            while (reader.Read())
            {
                System.Collections.Generic.IDictionary<string, object> line = new System.Collections.Generic.Dictionary<string, object>();
                for (int i = 0; i < reader.FieldCount; i++)
                    line[reader.GetName(i)] = reader.GetValue(i);
                result.Add(line);
            }
            return result;
        }

    }
}
