using System.Security.Principal;
using System.ServiceProcess;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using IpPbxConfigurationEngine;
using System.Globalization;
using System.Diagnostics;
namespace IpPbxConfigUtility {
    /// <summary>
    /// Compares two values as strings but ignores their case.
    /// </summary>
    public class IgnoreCaseComparer : IEqualityComparer<string> {
        /// <summary>
        /// CaseInsensitiveComparer compares by culture, while GetHashCode uses invariant upper
        /// case, so with a non-invariant culture, strings that are equal may get different hash
        /// codes.
        /// </summary>
        readonly CaseInsensitiveComparer comparer;

        /// <summary>
        /// Constructs a case-insensitive comparer.
        /// </summary>
        public IgnoreCaseComparer() {
            comparer = CaseInsensitiveComparer.DefaultInvariant;
        }

        /// <summary>
        /// Constructs a case-insensitive comparer.
        /// </summary>
        /// <param name="culture">The <see cref="System.Globalization.CultureInfo" /> object to be used for the comparison.</param>
        /// <exception cref="System.ArgumentNullException">The culture value is null.</exception>
        public IgnoreCaseComparer(CultureInfo culture) {

            comparer = new CaseInsensitiveComparer(culture);
        }

        /// <summary>
        /// Compares two values as strings in a case-insensitive manner.
        /// </summary>
        /// <param name="x">The first string to compare.</param>
        /// <param name="y">The second string to compare.</param>
        /// <returns>
        /// True if the two strings are equal, ignoring case; otherwise false.
        /// </returns>
        public bool Equals(string x, string y) {
            // Equals accepts null, but GetHashCode throws on it, so hashed collections cannot hold
            // a null key.
            return comparer.Compare(x, y) == 0;
        }

        /// <summary>
        /// Gets the hash code of the uppercase representation of the given string.
        /// </summary>
        /// <param name="obj">A string value.</param>
        /// <returns>
        /// The hash code of the uppercase representation of the given string.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">The obj is argument is null.</exception>
        public int GetHashCode(string obj) {
            if (obj == null) {
                throw new ArgumentNullException(new StackTrace().GetFrame(0).GetMethod().ToString());
            }

            // Upper-casing first gives strings that differ only in case the same hash, which
            // Equals requires.
            return obj.ToUpperInvariant().GetHashCode();
        }
    }
}
