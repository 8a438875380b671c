using System;

namespace IpPbx.Cloud.RegistrationApi.Interfaces
{
  /// <summary>
  /// simple trace interface for generic classes.
  /// </summary>
  public interface ITrace
  {
    /// <summary>
    /// Overload without a level, for callers that do not choose one.
    /// </summary>
    void TraceLine(string method, string message);

    void TraceLine(System.Diagnostics.TraceLevel level, string method, string message);
    /// <summary>
    /// messageBlock carries multi-line text that is traced apart from the one-line message.
    /// </summary>
    void TraceBlock(System.Diagnostics.TraceLevel level, string method, string message, string messageBlock);

    /// <summary>
    /// Trace exception
    /// </summary>
    void TraceException(System.Diagnostics.TraceLevel level, string method, Exception ex);
  }
}
