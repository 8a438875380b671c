/*
 * Remote connector check outcomes; Ok, first, is the default value.
 */
namespace Beldanix.Contracts.Models
{
    public enum RemoteConnectorValidationResult
    {
        Ok,
        ConfigureRc,
        ConfigureRcLater,
    }
}
