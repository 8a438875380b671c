using System.Runtime.CompilerServices;

// The tests drive the parser and the engine as Program does.
[assembly: InternalsVisibleTo("Tests")]
