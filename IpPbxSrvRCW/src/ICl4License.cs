/*
 * Opaque eight-byte native C++ class layout; SClLicense holds a pointer to it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct ICl4License
{
	private long storage;
}
