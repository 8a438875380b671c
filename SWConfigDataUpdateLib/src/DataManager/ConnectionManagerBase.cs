namespace SWConfigDataUpdateLib.DataManager
{
  /// <summary>
  /// Abstract base class for the connection managers.  Defines the 2 abstract methods
  /// that all connection managers must implement for this project.  Also contains the variables
  /// needed for keeping track of open/close and idle connections.
  /// </summary>
  public abstract class ConnectionManagerBase
  {
    protected bool connectionOpened;
    protected bool connectionIdle;

    public abstract void open();
    public abstract void close();
  }
}
