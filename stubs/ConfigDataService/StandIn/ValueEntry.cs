// Base of the stand-in's entries whose columns may be null (the CDS client's typed rows with their
// Is...Null members): values by column name, enumerations kept as int so the store can hold them.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ConfigDataService.StandIn
{
    public abstract class ValueEntry
    {
        protected Dictionary<string, object> Values { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// The columns set since the entry was read.
        /// </summary>
        protected HashSet<string> Changed { get; } = new HashSet<string>();

        protected T Get<T>([CallerMemberName] string name = null)
        {
            if (!this.Values.TryGetValue(name, out var value) || value == null)
            {
                return default(T);
            }
            var type = typeof(T);
            return (T)(type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type));
        }

        protected void Set<T>(T value, [CallerMemberName] string name = null)
        {
            this.Values[name] = value is Enum ? Convert.ToInt32(value) : (object)value;
            this.Changed.Add(name);
        }

        protected bool IsNull(string name)
        {
            return !this.Values.TryGetValue(name, out var value) || value == null;
        }
    }
}
