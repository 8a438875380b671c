using System;
using System.Runtime.InteropServices;

internal class WrapOnLogoffDeviceCallback : IDisposable
{
    private void ReleaseCallback()
    {
    }
    protected virtual void Dispose
        ([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
    }
    /// <summary>
    ///     Safe dispose method
    /// </summary>
    public void Dispose()
    {
        // Passing true signals explicit disposal, so an override may also release managed
        // resources.
        Dispose(true);
        // Tells the runtime to skip finalizing this object, since disposal has already run.
        GC.SuppressFinalize(this);
    }
}
