using System.Data;
using System.Data.SqlClient;

using System.Collections;

using SWConfigDataSharedLib.Exceptions;

namespace SWConfigDataUpdateLib.DataManager
{
  /// <summary>
  /// Connection Manager for the base application connection manager and the External CM for
  /// transactions over both.  Provides methods for opening, closing, registering etc.
  /// </summary>
  public class ConnectionManager : ConnectionManagerBase
  {
    //Database connection and transaction
    private SqlConnection connection;
    private SqlTransaction transaction;
    private static string connectionString;
    //External connection manager reference and
    //value used to determine if one has been set.
    private ConnectionManager externTransactionConnection;
    //Arraylist containing all of the commands registered to
    //the current transaction.  This is used to switch command between
    //transaction and non-transaction use.
    private ArrayList changedCommnads;

    /// <summary>
    /// Static and shared: managers built with the single-argument constructor take whatever value
    /// was set last.
    /// </summary>
    public static string ConnectionString
    { set { connectionString = value; } }

    public SqlConnection Connection
    {
      get { return connection; }
    }

    public SqlTransaction Transaction
    {
      get { return transaction; }
    }

    /// <summary>
    /// Constructor which takes the connection and applies the shared connection string to it
    /// </summary>
    public ConnectionManager(ref SqlConnection connection)
    {
      this.connection = connection;
      this.connection.ConnectionString = connectionString;
      this.changedCommnads = new ArrayList();
    }

    public ConnectionManager(ref SqlConnection connection, string connectionString)
    {
      this.connection = connection;
      this.connection.ConnectionString = connectionString;
      this.changedCommnads = new ArrayList();
    }

    /// <summary>
    /// Resets the changed commands back to being used with the connection
    /// associated with this manager and not using any transactiosn.
    /// </summary>
    private void resetChangedCommands()
    {
      foreach (SqlCommand cmd in changedCommnads)
      {
        cmd.Transaction = null;
        cmd.Connection = this.connection;
      }
    }

    /// <summary>
    /// Sets the external connection manage value to null and
    /// reverts any commands back to using this managers connection and transactions.
    /// </summary>
    public void removeOuterTranactionConnection()
    {
      resetChangedCommands();
      this.externTransactionConnection = null;
    }

    /// <summary>
    /// Takes an external connection manager and registers it.  This method will reset the
    /// external transaction connection manager to ensure it is set to null before setting this new one.
    /// </summary>
    public void registerOuterTransactionConnection(ConnectionManager externManager)
    {
      removeOuterTranactionConnection();
      this.externTransactionConnection = externManager;
    }

    /// <summary>
    /// Takes an SqlDataAdapter and registers all it's commands to the current transaction/connection setting.
    /// </summary>
    public void registerTransactionConnection(SqlDataAdapter da)
    {
      registerTransactionConnection(da.SelectCommand);
      registerTransactionConnection(da.InsertCommand);
      registerTransactionConnection(da.DeleteCommand);
      registerTransactionConnection(da.UpdateCommand);
    }

    /// <summary>
    /// Takes an SqlCommand and registers it to the current connection/transaction setup.
    /// </summary>
    public void registerTransactionConnection(SqlCommand cmd)
    {
      if (cmd != null)
      {
        if (externTransactionConnection != null)
        {
          cmd.Connection = externTransactionConnection.Connection;
          cmd.Transaction = externTransactionConnection.Transaction;
        }
        else
          cmd.Transaction = Transaction;

        // Every registered command is remembered so commit, rollback or removal of the outer
        // manager can move it back to this connection.
        changedCommnads.Add(cmd);
      }
    }

    /// <summary>
    /// Applies only to commands registered so far, not to ones registered later.
    /// </summary>
    public void setTransactionTimeout(int timeout)
    {
      foreach (SqlCommand cmd in changedCommnads)
        setCommandTimeout(cmd, timeout);
    }

    public void setCommandTimeout(SqlDataAdapter da, int timeout)
    {
      setCommandTimeout(da.SelectCommand, timeout);
      setCommandTimeout(da.InsertCommand, timeout);
      setCommandTimeout(da.DeleteCommand, timeout);
      setCommandTimeout(da.UpdateCommand, timeout);
    }

    public void setCommandTimeout(SqlCommand cmd, int timeout)
    {
      if (cmd != null)
        cmd.CommandTimeout = timeout;
    }

    /// <summary>
    /// Opens the connection.  Does a check to see if the connection is already opened.  If 
    /// not, this method opens the connection and changes the states to opened, not idle.  This
    /// ensures that nothing tried to close the server connection.
    /// </summary>
    public override void open()
    {
      // Connection.Open is only called when the flag says it is closed, so repeated open calls are
      // harmless.
      if (!this.connectionOpened)
        connection.Open();

      this.connectionIdle = false;
      this.connectionOpened = true;
    }

    /// <summary>
    /// Close the open connection, does a check to see if the connection can be
    /// closed or remains open.. That is, if another trans has an open connection,
    /// this transaction will leave the connection open and just switch the status from
    /// idle to not idle.
    /// </summary>
    public override void close()
    {
      // Only acts when the flag shows the connection as opened, so repeated close calls are
      // harmless.
      if (this.connectionOpened)
      {
        connection.Close();
        this.connectionIdle = false;
        this.connectionOpened = false;
        transaction = null;
      }
    }

    /// <summary>
    /// Starts the transaction. This method will throw an exception if there is no current open connection.
    /// </summary>
    public void beginTransaction()
    {
      // BeginTransaction needs an open connection, so open must be called first.
      if (this.connectionOpened)
      {
        transaction = connection.BeginTransaction();
        return;
      }
      throw new SBaseException("Cannot open transaction on closed connection.");
    }

    /// <summary>
    /// Commits the current transaction and resets the registered commands.
    /// </summary>
    public void commitTransaction()
    {
      if (transaction != null)
      {
        // Commands are detached from the finished transaction so later use does not point at a
        // completed transaction.
        transaction.Commit();
        resetChangedCommands();
        transaction = null;
      }
    }

    /// <summary>
    /// Rolls back the current transaction and resets the registered commands.
    /// </summary>
    public void rollbackTransaction()
    {
      if (transaction != null)
      {
        transaction.Rollback();
        resetChangedCommands();
        transaction = null;
      }
    }

    /// <summary>
    /// Calls update on the passed data adapter and passes the modified row in to
    /// it. This method then closes the connection automatically and resets this manager.
    /// </summary>
    /// <param name="da">SqlDataAdapter used to update data.</param>
    /// <param name="modifiedRow">DataRow to be updated on source.</param>
    internal void updateSingleRow(SqlDataAdapter da, DataRow modifiedRow)
    {

      // Unchanged rows are rejected up front because the adapter would write nothing; detached
      // rows have no table to update.
      if (modifiedRow.RowState == DataRowState.Unchanged)
      {
        throw new UserDbException(UserDbException.Err.DbProxy_DataUnchanged, "The entry has not been changed. Unchanged data will not be written to database");
      }
      else if (modifiedRow.RowState == DataRowState.Detached)
      {
        throw new UserDbException(UserDbException.Err.DbProxy_UpdateError, "Critical Error: trying to update unbound DataRow.");
      }
      DataRow[] rows = { modifiedRow };
      //Catch any errors that the update might throw and display them to the user.
      try
      {
        this.open();
        da.Update(rows);

        return;
      }
      catch (DBConcurrencyException)
      {
        throw new UserDbException(UserDbException.Err.DbProxy_ConcurentDataUpdated, "Data was changed by third party. Update data from server before writing changes.");
      }
      catch (SqlException e)
      {
        throw new UserDbException(UserDbException.Err.DbProxy_UpdateError, e.Message);
      }
      finally
      {
        this.close();
      }
    }

    /// <summary>
    /// Unlike the single-row overload, the row states are not checked here and go straight to the
    /// adapter.
    /// </summary>
    internal void updateSingleRow(SqlDataAdapter da, DataRow[] modifiedRows)
    {
      //Catch any errors that the update might throw and display them to the user.
      try
      {
        this.open();
        da.Update(modifiedRows);

        return;
      }
      catch (DBConcurrencyException)
      {
        throw new UserDbException(UserDbException.Err.DbProxy_ConcurentDataUpdated, "Data was changed by third party. Update data from server before writing changes.");
      }
      catch (SqlException e)
      {
        throw new UserDbException(UserDbException.Err.DbProxy_UpdateError, e.Message);
      }
      finally
      {
        this.close();
      }
    }

    private void updateForOpenConnection(SqlDataAdapter da, DataTable dt, DataRowState states)
    {
      // GetChanges returns null when no row matches, so there is nothing to update.
      DataTable modTable = dt.GetChanges(states);

      if (modTable != null)
      {
        // The copy keeps the source table name so adapter table mappings still apply.
        modTable.TableName = dt.TableName;
        da.Update(modTable);
        // The update runs on a copy, so the matching rows of the original table are accepted
        // afterwards to keep it in sync: deleted rows leave it, saved rows stay unchanged.
        foreach (DataRow dr in new ArrayList(dt.Rows))
        {
          if ((dr.RowState & states) != 0)
            dr.AcceptChanges();
        }
      }
    }

    internal void updateHelperForDelete(SqlDataAdapter da, DataTable dt)
    {
      updateForOpenConnection(da, dt, DataRowState.Deleted);
    }

    internal void updateHelperForNoDelete(SqlDataAdapter da, DataTable dt)
    {
      // Inserts and edits are written separately from deletes, so the caller can choose the order
      // of the two passes.
      updateForOpenConnection(da, dt, DataRowState.Added | DataRowState.Modified);
    }

    internal void RemoveDeletedRows(DataSet ds)
    {
      foreach (DataTable dt in ds.Tables)
      {
        RemoveDeletedRows(dt);
      }
    }

    internal void RemoveDeletedRows(DataTable table)
    {
      // Removes rows marked Deleted from the table without sending anything to the database.
      DataRow[] rows = table.Select("", "", DataViewRowState.Deleted);

      foreach (DataRow row in rows)
        table.Rows.Remove(row);
    }
  }
}
