/*
 * Pairs an HTTP status code with a message for a failed provisioning request; both are fixed by
 * the constructor.
 */
using System.Net;

namespace IpPbx.DCF.Provisioning.Model
{
    public class ProvisioningError
    {
        public ProvisioningError(HttpStatusCode httpStatusCode, string errorMessage)
        {
            HttpStatusCode = httpStatusCode;
            ErrorMessge = errorMessage;
        }

        public HttpStatusCode HttpStatusCode { get; private set; }

        public string ErrorMessge { get; private set; }
    }
}
