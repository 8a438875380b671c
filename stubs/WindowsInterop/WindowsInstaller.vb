' Stand-in for the Windows Installer COM interop types: declarations only, with the members that
' IpPbxConfigUtility calls. The Installer object cannot be created on this machine.
Imports System.Runtime.InteropServices

Namespace WindowsInstaller

    <ComImport, Guid("000C1095-0000-0000-C000-000000000046")>
    Public Interface StringList
        ReadOnly Property Count As Integer
        Default ReadOnly Property Item(index As Integer) As String
    End Interface

    <ComImport, Guid("000C1090-0000-0000-C000-000000000046")>
    Public Interface Installer
        ReadOnly Property RelatedProducts(upgradeCode As String) As StringList
        ReadOnly Property ProductInfo(product As String, attribute As String) As String
        ReadOnly Property ComponentPath(product As String, component As String) As String
    End Interface

End Namespace
