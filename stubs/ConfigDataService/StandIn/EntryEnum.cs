// Base of the stand-in's client enumerations (the CDS client library's Enum proxies): a filter fills
// the primary collection with entries read from the store, a cursor walks it, Update writes it back.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SWConfigDataSharedLib.Exceptions;

namespace ConfigDataService.StandIn
{
    public abstract class EntryEnum<TEntry, TCollection> where TCollection : List<TEntry>, new()
    {
        private int position = -1;

        public TCollection PrimaryCollection { get; private set; } = new TCollection();

        public bool MoveFirst()
        {
            this.position = 0;
            return this.PrimaryCollection.Count > 0;
        }

        public bool MoveNext()
        {
            this.position++;
            return this.position < this.PrimaryCollection.Count;
        }

        public void Reset()
        {
            this.position = -1;
        }

        public TEntry GetCurrentObject()
        {
            if (this.position < 0 || this.position >= this.PrimaryCollection.Count)
            {
                throw new SBaseException("The enumeration has no current object.");
            }
            return this.PrimaryCollection[this.position];
        }

        public int Count()
        {
            return this.PrimaryCollection.Count;
        }

        public void Clear()
        {
            this.PrimaryCollection.Clear();
            this.Reset();
        }

        /// <summary>
        /// Releases the enumeration's entries; the stand-in holds no connection to give back.
        /// </summary>
        public void FreeForReuse()
        {
            this.Clear();
        }

        /// <summary>
        /// A filter's match as SQL LIKE does it in the CDS database: case-insensitive, % for any text.
        /// </summary>
        protected static bool Like(string value, string pattern)
        {
            var regex = "^" + Regex.Escape(pattern ?? string.Empty).Replace("%", ".*") + "$";
            return value != null && Regex.IsMatch(value, regex, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Replaces the primary collection with the entries a filter found.
        /// </summary>
        protected void Fill(IEnumerable<TEntry> entries)
        {
            this.PrimaryCollection = new TCollection();
            this.PrimaryCollection.AddRange(entries);
            this.Reset();
        }
    }
}
