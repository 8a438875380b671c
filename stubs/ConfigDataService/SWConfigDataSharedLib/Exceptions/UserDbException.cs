// Stand-in for the CDS shared library's database exception: a failed database operation.
using System.Data.SqlClient;

namespace SWConfigDataSharedLib.Exceptions
{
    public class UserDbException : SBaseException
    {
        public enum Err
        {
            DbProxy_SqlError,
            DbProxy_DataUnchanged,
            DbProxy_UpdateError,
            DbProxy_ConcurentDataUpdated,
            UpdatePosible
        }

        public UserDbException(Err error, string message) : base(message)
        {
        }

        public UserDbException(SqlException exception) : base(exception.Message, exception)
        {
        }
    }
}
