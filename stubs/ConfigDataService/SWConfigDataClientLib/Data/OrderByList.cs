// Stand-in for the CDS client library's sort order of an enumeration's filter: the names of the
// columns to sort by. The stand-in's filters return entries in ID order, which is what an empty list
// (the only one its callers pass) asks.
using System.Collections.Generic;

namespace SWConfigDataClientLib.Data
{
    public class OrderByList : List<string>
    {
    }
}
