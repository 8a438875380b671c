// Stand-in for the CDS data manager of change management. The CDS records changes through
// database triggers; the stand-in's store records them through ChangeLog and has no triggers.
namespace SWConfigDataLib.Datamanager
{
    public class DMChangeManagement
    {
        public DMChangeManagement(string connectionString)
        {
        }

        /// <summary>
        /// Removes the change triggers: the stand-in's store has none.
        /// </summary>
        public void deleteTriggers()
        {
        }
    }
}
