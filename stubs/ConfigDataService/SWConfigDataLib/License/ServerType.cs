// Stand-in for the CDS licensing server types that the callers here name, as stored in the global
// config item Server/Licensing/ServerType.
namespace SWConfigDataLib.License
{
    public enum ServerType
    {
        Express = 0,
        Premium = 1
    }
}
