using System;
using System.Data;
using System.Data.SQLite;

namespace Allador.Util
{
    /// <summary>
    /// One open connection to a SQLite database file, created if missing. Transactions do not
    /// nest: BeginTransaction reports false while one is already open, and Commit and Rollback do
    /// nothing when none is. Values for new statements go in as '?' parameters, in order.
    /// </summary>
    public class SQLiteHelper : IDisposable
    {
        internal SQLiteConnection connection;
        internal SQLiteTransaction transaction;

        public SQLiteHelper( string filename )
        {
            // The timeout also lets a statement wait for another process's lock on the file.
            connection = new SQLiteConnection( "Data Source=" + filename + ";Default Timeout=30" );
            connection.Open();
        }

        public bool TableExists( string tableName )
        {
            return Convert.ToInt32( ExecuteScalar( "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name=?", tableName ) ) > 0;
        }

        public int ExecuteNonQuery( string sql, params object[] parameters )
        {
            using ( SQLiteCommand command = CreateCommand( sql, parameters ) )
                return command.ExecuteNonQuery();
        }

        public object ExecuteScalar( string sql, params object[] parameters )
        {
            using ( SQLiteCommand command = CreateCommand( sql, parameters ) )
                return command.ExecuteScalar();
        }

        public IDataReader ExecuteReader( string sql, params object[] parameters )
        {
            return CreateCommand( sql, parameters ).ExecuteReader( CommandBehavior.Default );
        }

        public bool BeginTransaction()
        {
            lock ( this )
            {
                if ( transaction != null )
                    return false;
                transaction = connection.BeginTransaction();
                return true;
            }
        }

        public void CommitTransaction()
        {
            lock ( this )
            {
                if ( transaction != null )
                    transaction.Commit();
                transaction = null;
            }
        }

        public void RollbackTransaction()
        {
            lock ( this )
            {
                if ( transaction != null )
                    transaction.Rollback();
                transaction = null;
            }
        }

        public void Dispose()
        {
            lock ( this )
            {
                if ( connection != null )
                {
                    RollbackTransaction();
                    connection.Dispose();
                    connection = null;
                }
            }
        }

        private SQLiteCommand CreateCommand( string sql, object[] parameters )
        {
            SQLiteCommand command = new SQLiteCommand( sql, connection );
            foreach ( object value in parameters )
                command.Parameters.Add( new SQLiteParameter { Value = value } );
            return command;
        }
    }
}
