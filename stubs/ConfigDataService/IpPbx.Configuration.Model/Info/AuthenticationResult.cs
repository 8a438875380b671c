// Stand-in for the CDS model's log-in results (Windows account and user name/password).
namespace IpPbx.Configuration.Model.Info
{
    public enum WindowsAuthenticationResultType
    {
        WindowsAuthenticationResultTypeSuccess,
        WindowsAuthenticationResultTypeFailed,
    }

    public enum UserCredentialsAuthenticationResultType
    {
        UserCredentialsAuthenticationResultTypeSuccess,
        UserCredentialsAuthenticationResultTypeFailed,
    }

    public class WindowsAuthenticationResult
    {
        public string Username { get; set; }

        public int UserId { get; set; }

        public WindowsAuthenticationResultType ResultType { get; set; }
    }

    public class UserCredentialsAuthenticationResult
    {
        public string UserName { get; set; }

        public int UserId { get; set; }

        public UserCredentialsAuthenticationResultType ResultType { get; set; }
    }
}
