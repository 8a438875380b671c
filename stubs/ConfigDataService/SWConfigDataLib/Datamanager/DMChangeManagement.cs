// Stand-in for the CDS data manager of change management: its change triggers are SQL Server
// triggers of the database (named ChangeManagement_*), dropped through SqlClient.
using System.Collections.Generic;
using System.Data.SqlClient;
using SWConfigDataSharedLib.Exceptions;

namespace SWConfigDataLib.Datamanager
{
    public class DMChangeManagement
    {
        private readonly string connectionString;

        public DMChangeManagement(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public void deleteTriggers()
        {
            try
            {
                using (var connection = new SqlConnection(this.connectionString))
                {
                    connection.Open();
                    var triggers = new List<string>();
                    using (var command = new SqlCommand("SELECT OBJECT_SCHEMA_NAME(object_id) + N'.' + name FROM sys.triggers WHERE parent_class = 1 AND name LIKE @pattern", connection))
                    {
                        command.Parameters.AddWithValue("@pattern", "ChangeManagement[_]%");
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                triggers.Add(reader.GetString(0));
                            }
                        }
                    }
                    foreach (var trigger in triggers)
                    {
                        using (var command = new SqlCommand("DECLARE @sql nvarchar(max) = N'DROP TRIGGER ' + QUOTENAME(PARSENAME(@trigger, 2)) + N'.' + QUOTENAME(PARSENAME(@trigger, 1)); EXEC (@sql)", connection))
                        {
                            command.Parameters.AddWithValue("@trigger", trigger);
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (SqlException e)
            {
                throw new UserDbException(e);
            }
        }
    }
}
