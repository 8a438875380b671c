/*
 * Gives each configuration-store entry, collection, sortable collection, primary collection and
 * enum type shown here an Assign overload that takes two pointers of that one type. Each overload
 * reinterprets both pointers as CMObject* and passes them to Copy, o first and r second, then
 * returns o as it came in. Since C# converts pointers implicitly only to void*, the overloads let
 * callers pass typed pointers without casting, and the compiler rejects a pair whose two pointer
 * types differ. No overload keeps state, checks for null or compares o with r.
 */
using System.ServiceModel;
using System.ServiceModel.Description;
//IPPBX
using IpPbxCDSSharedLib.CMObjects;
using IpPbxCDSSharedLib.CMCommonDefs;

internal partial class Module1
    {
    #region Methods

    #region SConfigStore.SGroups.CMGroupEntrySortableCollection

    /// <summary>
    /// Chosen by overload resolution on the static pointer type, so both arguments must be
    /// CMGroupEntrySortableCollection*; pointers to any other type in this file do not convert
    /// implicitly and will not bind here.
    /// </summary>
    internal static unsafe SConfigStore.SGroups.CMGroupEntrySortableCollection* Assign(SConfigStore.SGroups.CMGroupEntrySortableCollection* o,SConfigStore.SGroups.CMGroupEntrySortableCollection* r)
        {
        // The explicit pointer casts reinterpret the addresses with no runtime type test, so they
        // never throw; Copy receives o and r in the same order the caller gave them.
        Copy((CMObject*)o,(CMObject*)r);
        // o is returned untouched because Copy gets the pointer by value and cannot move it; this
        // allows nesting, so Assign(Assign(a, b), c) calls Copy(a, b) and then Copy(a, c).
        return o;
        }


    #endregion /SConfigStore.SGroups.CMGroupEntrySortableCollection

    #region SConfigStore.SGroups.CMGroupEnum

    /// <summary>
    /// A null o is not checked here and reaches Copy as a null CMObject*; if Copy returns normally,
    /// null comes back to the caller.
    /// </summary>
    internal static unsafe SConfigStore.SGroups.CMGroupEnum* Assign(SConfigStore.SGroups.CMGroupEnum* o,SConfigStore.SGroups.CMGroupEnum* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SGroups.CMGroupEnum

    #region SConfigStore.SInternalNumbers.CMPreferredPublicNumberEntry

    /// <summary>
    /// Callers need an unsafe context, because the parameter and return types are pointers; the
    /// method itself does nothing beyond the cast, the Copy call and the return.
    /// </summary>
    internal static unsafe SConfigStore.SInternalNumbers.CMPreferredPublicNumberEntry* Assign(SConfigStore.SInternalNumbers.CMPreferredPublicNumberEntry* o,SConfigStore.SInternalNumbers.CMPreferredPublicNumberEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SInternalNumbers.CMPreferredPublicNumberEntry

    #region SConfigStore.SInternalNumbers.CMPreferredPublicNumberEntrySortableCollection

    /// <summary>
    /// Writing Assign(null, null) does not compile, since a null literal fits every overload in
    /// this file; cast at least one argument, for example to
    /// CMPreferredPublicNumberEntrySortableCollection*, to pick this one.
    /// </summary>
    internal static unsafe SConfigStore.SInternalNumbers.CMPreferredPublicNumberEntrySortableCollection* Assign(SConfigStore.SInternalNumbers.CMPreferredPublicNumberEntrySortableCollection* o,
                                                                                       SConfigStore.SInternalNumbers.CMPreferredPublicNumberEntrySortableCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SInternalNumbers.CMPreferredPublicNumberEntrySortableCollection

    #region SConfigStore.SInternalNumbers.CMPreferredPublicNumberEntryCollection

    /// <summary>
    /// Whatever Copy returns, if anything, is discarded; the value handed back is the o pointer,
    /// not a result from Copy.
    /// </summary>
    internal static unsafe SConfigStore.SInternalNumbers.CMPreferredPublicNumberEntryCollection* Assign(SConfigStore.SInternalNumbers.CMPreferredPublicNumberEntryCollection* o,SConfigStore.SInternalNumbers.CMPreferredPublicNumberEntryCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SInternalNumbers.CMPreferredPublicNumberEntryCollection

    #region SConfigStore.SInternalNumbers.CMPublicNumberEntry

    /// <summary>
    /// Passing the same pointer as o and r is allowed by this method, which forwards both unchanged
    /// to Copy without comparing them.
    /// </summary>
    internal static unsafe SConfigStore.SInternalNumbers.CMPublicNumberEntry* Assign(SConfigStore.SInternalNumbers.CMPublicNumberEntry* o,SConfigStore.SInternalNumbers.CMPublicNumberEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SInternalNumbers.CMPublicNumberEntry

    #region SConfigStore.SInternalNumbers.CMPublicNumberEntrySortableCollection

    /// <summary>
    /// If Copy throws, the exception leaves this overload before the return, so the caller gets no
    /// pointer back.
    /// </summary>
    internal static unsafe SConfigStore.SInternalNumbers.CMPublicNumberEntrySortableCollection* Assign(SConfigStore.SInternalNumbers.CMPublicNumberEntrySortableCollection* o,
                                                                                       SConfigStore.SInternalNumbers.CMPublicNumberEntrySortableCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SInternalNumbers.CMPublicNumberEntrySortableCollection

    #region SConfigStore.SInternalNumbers.CMPublicNumberEntryCollection

    /// <summary>
    /// A CMPublicNumberEntryCollection* and a CMPublicNumberEntrySortableCollection* are distinct
    /// pointer types, so each has its own overload and one cannot stand in for the other without an
    /// explicit cast.
    /// </summary>
    internal static unsafe SConfigStore.SInternalNumbers.CMPublicNumberEntryCollection* Assign(SConfigStore.SInternalNumbers.CMPublicNumberEntryCollection* o,SConfigStore.SInternalNumbers.CMPublicNumberEntryCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SInternalNumbers.CMPublicNumberEntryCollection

    #region SConfigStore.SInternalNumbers.CMValidPortBundleEntry

    /// <summary>
    /// Both parameters become CMObject* before the call, so Copy sees only that common view of a
    /// CMValidPortBundleEntry and not its concrete type.
    /// </summary>
    internal static unsafe SConfigStore.SInternalNumbers.CMValidPortBundleEntry* Assign(SConfigStore.SInternalNumbers.CMValidPortBundleEntry* o,SConfigStore.SInternalNumbers.CMValidPortBundleEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SInternalNumbers.CMValidPortBundleEntry

    #region SConfigStore.SInternalNumbers.CMValidPortBundleEntrySortableCollection

    /// <summary>
    /// The return type equals the parameter type, so the result can be stored back into a
    /// CMValidPortBundleEntrySortableCollection* variable with no cast.
    /// </summary>
    internal static unsafe SConfigStore.SInternalNumbers.CMValidPortBundleEntrySortableCollection* Assign(SConfigStore.SInternalNumbers.CMValidPortBundleEntrySortableCollection* o,
                                                                                       SConfigStore.SInternalNumbers.CMValidPortBundleEntrySortableCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SInternalNumbers.CMValidPortBundleEntrySortableCollection

    #region SConfigStore.SInternalNumbers.CMValidPortBundlePrimaryCollection

    /// <summary>
    /// For CMValidPortBundlePrimaryCollection the order is kept as given: the first argument
    /// becomes Copy's first argument and is also the pointer returned.
    /// </summary>
    internal static unsafe SConfigStore.SInternalNumbers.CMValidPortBundlePrimaryCollection* Assign(SConfigStore.SInternalNumbers.CMValidPortBundlePrimaryCollection* o,SConfigStore.SInternalNumbers.CMValidPortBundlePrimaryCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SInternalNumbers.CMValidPortBundlePrimaryCollection

    #region SConfigStore.SInternalNumbers.CMInternalNumberEntry

    /// <summary>
    /// The SInternalNumbers CMInternalNumberEntry type is separate from the SUsers type of the same
    /// short name further down; each namespace has its own overload, resolved by the full pointer
    /// type.
    /// </summary>
    internal static unsafe SConfigStore.SInternalNumbers.CMInternalNumberEntry* Assign(SConfigStore.SInternalNumbers.CMInternalNumberEntry* o,SConfigStore.SInternalNumbers.CMInternalNumberEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SInternalNumbers.CMInternalNumberEntry

    #region SConfigStore.SInternalNumbers.CMInternalNumberEntrySortableCollection

    /// <summary>
    /// The cast and the call behave exactly as for the single-entry overload above, only the static
    /// pointer type differs, which is what steers overload resolution here.
    /// </summary>
    internal static unsafe SConfigStore.SInternalNumbers.CMInternalNumberEntrySortableCollection* Assign(SConfigStore.SInternalNumbers.CMInternalNumberEntrySortableCollection* o,
                                                                                       SConfigStore.SInternalNumbers.CMInternalNumberEntrySortableCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SInternalNumbers.CMInternalNumberEntrySortableCollection

    #region SConfigStore.SInternalNumbers.CMInternalNumberPrimaryCollection

    /// <summary>
    /// No null check on r: a null r is forwarded to Copy as is, and whatever Copy does with it
    /// decides the outcome.
    /// </summary>
    internal static unsafe SConfigStore.SInternalNumbers.CMInternalNumberPrimaryCollection* Assign(SConfigStore.SInternalNumbers.CMInternalNumberPrimaryCollection* o,SConfigStore.SInternalNumbers.CMInternalNumberPrimaryCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SInternalNumbers.CMInternalNumberPrimaryCollection

    #region SConfigStore.SInternalNumbers.CMInternalNumberEnum

    /// <summary>
    /// An enum type as used here is treated like the other types: both pointers are cast to
    /// CMObject* and o is returned.
    /// </summary>
    internal static unsafe SConfigStore.SInternalNumbers.CMInternalNumberEnum* Assign(SConfigStore.SInternalNumbers.CMInternalNumberEnum* o,SConfigStore.SInternalNumbers.CMInternalNumberEnum* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SInternalNumbers.CMInternalNumberEnum

    #region SConfigStore.SInternalNumbers.CMPortPublicNumberEntry

    /// <summary>
    /// Calling with a CMPortPublicNumberEntry* and a void* fails to compile, because void* does not
    /// convert implicitly back to a typed pointer.
    /// </summary>
    internal static unsafe SConfigStore.SInternalNumbers.CMPortPublicNumberEntry* Assign(SConfigStore.SInternalNumbers.CMPortPublicNumberEntry* o,SConfigStore.SInternalNumbers.CMPortPublicNumberEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SInternalNumbers.CMPortPublicNumberEntry

    #region SConfigStore.SInternalNumbers.CMPortPublicNumberEntryCollection

    /// <summary>
    /// A nested call such as Assign(x, Assign(y, z)) first runs Copy(y, z), then Copy(x, y), since
    /// the inner call's result is y.
    /// </summary>
    internal static unsafe SConfigStore.SInternalNumbers.CMPortPublicNumberEntryCollection* Assign(SConfigStore.SInternalNumbers.CMPortPublicNumberEntryCollection* o,SConfigStore.SInternalNumbers.CMPortPublicNumberEntryCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SInternalNumbers.CMPortPublicNumberEntryCollection

    #region SConfigStore.SInternalNumbers.CMPortPublicNumberEntrySortableCollection

    /// <summary>
    /// Unsafe code must be enabled for the project, as the unsafe modifier and pointer parameters
    /// are rejected otherwise.
    /// </summary>
    internal static unsafe SConfigStore.SInternalNumbers.CMPortPublicNumberEntrySortableCollection* Assign(SConfigStore.SInternalNumbers.CMPortPublicNumberEntrySortableCollection* o,
                                                                                       SConfigStore.SInternalNumbers.CMPortPublicNumberEntrySortableCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SInternalNumbers.CMPortPublicNumberEntrySortableCollection
    #region SConfigStore.SUsers.CMUserSituationEntry

    /// <summary>
    /// First overload for the SUsers types; it follows the same cast, call and return steps as the
    /// ones above.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMUserSituationEntry* Assign(SConfigStore.SUsers.CMUserSituationEntry* o,SConfigStore.SUsers.CMUserSituationEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMUserSituationEntry

    #region SConfigStore.SUsers.CMUserSituationEntryCollection

    /// <summary>
    /// The method never dereferences o or r itself, so reading or writing the memory behind them
    /// happens only inside Copy.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMUserSituationEntryCollection* Assign(SConfigStore.SUsers.CMUserSituationEntryCollection* o,SConfigStore.SUsers.CMUserSituationEntryCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMUserSituationEntryCollection

    #region SConfigStore.SUsers.CMUserSituationEntrySortableCollection

    /// <summary>
    /// Overload resolution sees the full name
    /// SConfigStore.SUsers.CMUserSituationEntrySortableCollection*, so a same-named type elsewhere
    /// would need its own overload.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMUserSituationEntrySortableCollection* Assign(SConfigStore.SUsers.CMUserSituationEntrySortableCollection* o,
                                                                                    SConfigStore.SUsers.CMUserSituationEntrySortableCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMUserSituationEntrySortableCollection

    #region SConfigStore.SUsers.CMUserFileNameEntry

    /// <summary>
    /// When o is null, the returned null lets a caller detect that nothing was passed, since this
    /// method does not substitute another pointer.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMUserFileNameEntry* Assign(SConfigStore.SUsers.CMUserFileNameEntry* o,SConfigStore.SUsers.CMUserFileNameEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMUserFileNameEntry

    #region SConfigStore.SUsers.CMUserFileNameEntryCollection

    /// <summary>
    /// Any code that assigns the result back to the same variable, x = Assign(x, y), leaves x's
    /// value unchanged, because o comes back as given.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMUserFileNameEntryCollection* Assign(SConfigStore.SUsers.CMUserFileNameEntryCollection* o,SConfigStore.SUsers.CMUserFileNameEntryCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMUserFileNameEntryCollection

    #region SConfigStore.SUsers.CMUserFileNameEntrySortableCollection

    /// <summary>
    /// Both arguments are read once, in order o then r, while the casts are evaluated before Copy
    /// is entered.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMUserFileNameEntrySortableCollection* Assign(SConfigStore.SUsers.CMUserFileNameEntrySortableCollection* o,
                                                                                    SConfigStore.SUsers.CMUserFileNameEntrySortableCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMUserFileNameEntrySortableCollection

    #region SConfigStore.SUsers.CMRedialItemEntry

    /// <summary>
    /// A caller holding CMRedialItemEntry values rather than pointers must first take their
    /// addresses in an unsafe context, for example with &amp; on a local or inside a fixed
    /// statement.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMRedialItemEntry* Assign(SConfigStore.SUsers.CMRedialItemEntry* o,SConfigStore.SUsers.CMRedialItemEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMRedialItemEntry

    #region SConfigStore.SUsers.CMRedialItemEntryCollection

    /// <summary>
    /// The CMObject* view is produced by a plain reinterpret cast, so the address Copy receives
    /// equals the address passed to this overload.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMRedialItemEntryCollection* Assign(SConfigStore.SUsers.CMRedialItemEntryCollection* o,SConfigStore.SUsers.CMRedialItemEntryCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMRedialItemEntryCollection

    #region SConfigStore.SUsers.CMRedialItemEntrySortableCollection

    /// <summary>
    /// Like its siblings, this overload is static and uses no field of Module1, so concurrent calls
    /// share no state inside this method.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMRedialItemEntrySortableCollection* Assign(SConfigStore.SUsers.CMRedialItemEntrySortableCollection* o,
                                                                                    SConfigStore.SUsers.CMRedialItemEntrySortableCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMRedialItemEntrySortableCollection

    #region SConfigStore.SUsers.CMUserPhoneCallListEntry

    /// <summary>
    /// For CMUserPhoneCallListEntry the overload is only a typed front for Copy; any change in how
    /// objects are copied has to be made in Copy, not here.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMUserPhoneCallListEntry* Assign(SConfigStore.SUsers.CMUserPhoneCallListEntry* o,SConfigStore.SUsers.CMUserPhoneCallListEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMUserPhoneCallListEntry

    #region SConfigStore.SUsers.CMUserPhoneCallListPrimaryCollection

    /// <summary>
    /// Types named PrimaryCollection get the same treatment as the plain and sortable collections;
    /// nothing here depends on which kind of type is passed.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMUserPhoneCallListPrimaryCollection* Assign(SConfigStore.SUsers.CMUserPhoneCallListPrimaryCollection* o,SConfigStore.SUsers.CMUserPhoneCallListPrimaryCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMUserPhoneCallListPrimaryCollection

    #region SConfigStore.SUsers.CMUserPhoneCallListEntrySortableCollection

    /// <summary>
    /// If o and r point to objects of different real types but were cast to this pointer type by
    /// the caller, this overload cannot notice, since pointer casts carry no type information.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMUserPhoneCallListEntrySortableCollection* Assign(SConfigStore.SUsers.CMUserPhoneCallListEntrySortableCollection* o,
                                                                                       SConfigStore.SUsers.CMUserPhoneCallListEntrySortableCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMUserPhoneCallListEntrySortableCollection

    #region SConfigStore.SUsers.CMUserPhoneCallbackRequestEntry

    /// <summary>
    /// A single Copy call and a return are the only steps; there is no loop, branch or early exit
    /// to keep in mind when changing it.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMUserPhoneCallbackRequestEntry* Assign(SConfigStore.SUsers.CMUserPhoneCallbackRequestEntry* o,SConfigStore.SUsers.CMUserPhoneCallbackRequestEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMUserPhoneCallbackRequestEntry
    #region SConfigStore.SUsers.CMUserPhoneCallbackRequestEntrySortableCollection

    /// <summary>
    /// The return value can be discarded; callers that do not need it can write Assign(a, b); as a
    /// statement.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMUserPhoneCallbackRequestEntrySortableCollection* Assign(SConfigStore.SUsers.CMUserPhoneCallbackRequestEntrySortableCollection* o,
                                                                                       SConfigStore.SUsers.CMUserPhoneCallbackRequestEntrySortableCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMUserPhoneCallbackRequestEntrySortableCollection

    #region SConfigStore.SUsers.CMUserPhoneCallbackRequestPrimaryCollection

    /// <summary>
    /// As elsewhere, the cast to CMObject* is required because Copy is called with CMObject*
    /// arguments and the typed pointer does not convert to it implicitly.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMUserPhoneCallbackRequestPrimaryCollection* Assign(SConfigStore.SUsers.CMUserPhoneCallbackRequestPrimaryCollection* o,SConfigStore.SUsers.CMUserPhoneCallbackRequestPrimaryCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMUserPhoneCallbackRequestPrimaryCollection

    #region SConfigStore.SUsers.CMPhoneBookEntry

    /// <summary>
    /// A call with two CMPhoneBookEntry* arguments binds here; mixing in a
    /// CMPhoneBookEntryCollection* pointer matches no overload in this file.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMPhoneBookEntry* Assign(SConfigStore.SUsers.CMPhoneBookEntry* o,SConfigStore.SUsers.CMPhoneBookEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMPhoneBookEntry

    #region SConfigStore.SUsers.CMPhoneBookEntryCollection

    /// <summary>
    /// Copy's behaviour on a null or aliased pair decides what happens for
    /// CMPhoneBookEntryCollection too; this layer adds no guard of its own.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMPhoneBookEntryCollection* Assign(SConfigStore.SUsers.CMPhoneBookEntryCollection* o,SConfigStore.SUsers.CMPhoneBookEntryCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMPhoneBookEntryCollection

    #region SConfigStore.SUsers.CMPhoneBookEntrySortableCollection

    /// <summary>
    /// The trailing parameter wraps onto a second line only for length; the signature is the same
    /// two-pointer form as the others.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMPhoneBookEntrySortableCollection* Assign(SConfigStore.SUsers.CMPhoneBookEntrySortableCollection* o,
                                                                                    SConfigStore.SUsers.CMPhoneBookEntrySortableCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMPhoneBookEntrySortableCollection

    #region SConfigStore.SUsers.CMUserNTAccountEntry

    /// <summary>
    /// Adding a field to CMUserNTAccountEntry needs no change here, since this overload never
    /// touches fields and passes only addresses.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMUserNTAccountEntry* Assign(SConfigStore.SUsers.CMUserNTAccountEntry* o,SConfigStore.SUsers.CMUserNTAccountEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMUserNTAccountEntry

    #region SConfigStore.SUsers.CMUserNTAccountEntryCollection

    /// <summary>
    /// Returning o lets the call appear in a larger expression, such as an argument to another
    /// method expecting a CMUserNTAccountEntryCollection*.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMUserNTAccountEntryCollection* Assign(SConfigStore.SUsers.CMUserNTAccountEntryCollection* o,SConfigStore.SUsers.CMUserNTAccountEntryCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMUserNTAccountEntryCollection

    #region SConfigStore.SUsers.CMUserNTAccountEntrySortableCollection

    /// <summary>
    /// Two SUsers.CMUserNTAccountEntrySortableCollection* pointers are the only arguments this
    /// overload accepts without an explicit cast at the call site.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMUserNTAccountEntrySortableCollection* Assign(SConfigStore.SUsers.CMUserNTAccountEntrySortableCollection* o,
                                                                                    SConfigStore.SUsers.CMUserNTAccountEntrySortableCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMUserNTAccountEntrySortableCollection

    #region SConfigStore.SUsers.CMSignalRelationEntry

    /// <summary>
    /// Same pattern for CMSignalRelationEntry: the casts reinterpret, Copy runs with o then r, and
    /// o is returned.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMSignalRelationEntry* Assign(SConfigStore.SUsers.CMSignalRelationEntry* o,SConfigStore.SUsers.CMSignalRelationEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMSignalRelationEntry

    #region SConfigStore.SUsers.CMSignalRelationEntryCollection

    /// <summary>
    /// Because no pointer is checked, a dangling or freed pointer reaches Copy unchanged; the
    /// caller must keep both objects alive for the call.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMSignalRelationEntryCollection* Assign(SConfigStore.SUsers.CMSignalRelationEntryCollection* o,SConfigStore.SUsers.CMSignalRelationEntryCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMSignalRelationEntryCollection

    #region SConfigStore.SUsers.CMSignalRelationEntrySortableCollection

    /// <summary>
    /// Swapping the arguments at a call site swaps them in Copy as well and changes which pointer
    /// is returned.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMSignalRelationEntrySortableCollection* Assign(SConfigStore.SUsers.CMSignalRelationEntrySortableCollection* o,
                                                                                    SConfigStore.SUsers.CMSignalRelationEntrySortableCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMSignalRelationEntrySortableCollection

    #region SConfigStore.SUsers.CMInternalNumberEntryCollection

    /// <summary>
    /// The SUsers CMInternalNumberEntryCollection is resolved separately from any SInternalNumbers
    /// type, because the namespace is part of the pointer type.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMInternalNumberEntryCollection* Assign(SConfigStore.SUsers.CMInternalNumberEntryCollection* o,SConfigStore.SUsers.CMInternalNumberEntryCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMInternalNumberEntryCollection

    #region SConfigStore.SUsers.CMInternalNumberEntry

    /// <summary>
    /// This overload for SUsers.CMInternalNumberEntry and the earlier one for
    /// SInternalNumbers.CMInternalNumberEntry never conflict, as their full pointer types differ.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMInternalNumberEntry* Assign(SConfigStore.SUsers.CMInternalNumberEntry* o,SConfigStore.SUsers.CMInternalNumberEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMInternalNumberEntry

    #region SConfigStore.SUsers.CMInternalNumberEntrySortableCollection

    /// <summary>
    /// Returning o rather than r means the pointer the caller keeps after x = Assign(x, y) is still
    /// x.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMInternalNumberEntrySortableCollection* Assign(SConfigStore.SUsers.CMInternalNumberEntrySortableCollection* o,
                                                                                    SConfigStore.SUsers.CMInternalNumberEntrySortableCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMInternalNumberEntrySortableCollection

    #region SConfigStore.SUsers.CMMembershipEntry

    /// <summary>
    /// A CMMembershipEntry pointer obtained inside a fixed block stays valid only while that block
    /// runs, so the call must complete within it.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMMembershipEntry* Assign(SConfigStore.SUsers.CMMembershipEntry* o,SConfigStore.SUsers.CMMembershipEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMMembershipEntry

    #region SConfigStore.SUsers.CMMembershipEntryCollection

    /// <summary>
    /// Nothing in this overload allocates, so it adds no memory of its own to the cost of Copy.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMMembershipEntryCollection* Assign(SConfigStore.SUsers.CMMembershipEntryCollection* o,SConfigStore.SUsers.CMMembershipEntryCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMMembershipEntryCollection

    #region SConfigStore.SUsers.CMMembershipEntrySortableCollection

    /// <summary>
    /// Like the other sortable collections, this type is handled with no awareness of ordering; the
    /// call passes addresses only.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMMembershipEntrySortableCollection* Assign(SConfigStore.SUsers.CMMembershipEntrySortableCollection* o,
                                                                                    SConfigStore.SUsers.CMMembershipEntrySortableCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMMembershipEntrySortableCollection

    #region SConfigStore.SUsers.CMCurrentUserDeviceEntry

    /// <summary>
    /// The cast to CMObject* drops the CMCurrentUserDeviceEntry type for the duration of the Copy
    /// call; the returned pointer regains it through the return type.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMCurrentUserDeviceEntry* Assign(SConfigStore.SUsers.CMCurrentUserDeviceEntry* o,SConfigStore.SUsers.CMCurrentUserDeviceEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMCurrentUserDeviceEntry

    #region SConfigStore.SUsers.CMCurrentUserDeviceEntryCollection

    /// <summary>
    /// Assign(c, c) with the same CMCurrentUserDeviceEntryCollection* for both reaches Copy as
    /// Copy(c, c) and then returns c.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMCurrentUserDeviceEntryCollection* Assign(SConfigStore.SUsers.CMCurrentUserDeviceEntryCollection* o,SConfigStore.SUsers.CMCurrentUserDeviceEntryCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMCurrentUserDeviceEntryCollection

    #region SConfigStore.SUsers.CMCurrentUserDeviceEntrySortableCollection

    /// <summary>
    /// Any exception from Copy, or a fault from an invalid address inside it, surfaces at the
    /// caller of this overload.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMCurrentUserDeviceEntrySortableCollection* Assign(SConfigStore.SUsers.CMCurrentUserDeviceEntrySortableCollection* o,
                                                                                    SConfigStore.SUsers.CMCurrentUserDeviceEntrySortableCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMCurrentUserDeviceEntrySortableCollection

    #region SConfigStore.SUsers.CMParallelCallEntry

    /// <summary>
    /// For CMParallelCallEntry the single statement before the return is the only place the two
    /// objects meet.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMParallelCallEntry* Assign(SConfigStore.SUsers.CMParallelCallEntry* o,SConfigStore.SUsers.CMParallelCallEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMParallelCallEntry

    #region SConfigStore.SUsers.CMParallelCallEntryCollection

    /// <summary>
    /// Expression-bodied or inlined rewrites must keep the order: Copy first, then return o, since
    /// the return value is read after the call.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMParallelCallEntryCollection* Assign(SConfigStore.SUsers.CMParallelCallEntryCollection* o,SConfigStore.SUsers.CMParallelCallEntryCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMParallelCallEntryCollection

    #region SConfigStore.SUsers.CMParallelCallEntrySortableCollection

    /// <summary>
    /// The overload exists per type so call sites need no casts; removing it would make existing
    /// calls with this pointer type fail to compile unless another overload matches.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMParallelCallEntrySortableCollection* Assign(SConfigStore.SUsers.CMParallelCallEntrySortableCollection* o,
                                                                                    SConfigStore.SUsers.CMParallelCallEntrySortableCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMParallelCallEntrySortableCollection

    #region SConfigStore.SUsers.CMUserIntrusionNumberEntry

    /// <summary>
    /// CMUserIntrusionNumberEntry follows the shared pattern with no extra steps.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMUserIntrusionNumberEntry* Assign(SConfigStore.SUsers.CMUserIntrusionNumberEntry* o,SConfigStore.SUsers.CMUserIntrusionNumberEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMUserIntrusionNumberEntry

    #region SConfigStore.SUsers.CMUserIntrusionNumberEntryCollection

    /// <summary>
    /// A null literal for r alone, Assign(p, null), binds here when p is a
    /// CMUserIntrusionNumberEntryCollection*, because the first argument fixes the overload.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMUserIntrusionNumberEntryCollection* Assign(SConfigStore.SUsers.CMUserIntrusionNumberEntryCollection* o,SConfigStore.SUsers.CMUserIntrusionNumberEntryCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMUserIntrusionNumberEntryCollection

    #region SConfigStore.SUsers.CMUserIntrusionNumberEntrySortableCollection

    /// <summary>
    /// The method is internal, so only code in the same assembly can call it.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMUserIntrusionNumberEntrySortableCollection* Assign(SConfigStore.SUsers.CMUserIntrusionNumberEntrySortableCollection* o,
                                                                                    SConfigStore.SUsers.CMUserIntrusionNumberEntrySortableCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMUserIntrusionNumberEntrySortableCollection

    #region SConfigStore.SUsers.CMSubstitutedNumberEntry

    /// <summary>
    /// For CMSubstitutedNumberEntry as for the others, the result and o are the same address, which
    /// callers can compare to confirm the call returned normally.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMSubstitutedNumberEntry* Assign(SConfigStore.SUsers.CMSubstitutedNumberEntry* o,SConfigStore.SUsers.CMSubstitutedNumberEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMSubstitutedNumberEntry

    #region SConfigStore.SUsers.CMSubstitutedNumberEntryCollection

    /// <summary>
    /// Copy is reached through the CMObject* view; this overload adds nothing specific to
    /// CMSubstitutedNumberEntryCollection.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMSubstitutedNumberEntryCollection* Assign(SConfigStore.SUsers.CMSubstitutedNumberEntryCollection* o,SConfigStore.SUsers.CMSubstitutedNumberEntryCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMSubstitutedNumberEntryCollection

    #region SConfigStore.SUsers.CMSubstitutedNumberEntrySortableCollection

    /// <summary>
    /// Both pointers are forwarded in one call; there is no step between the casts where either
    /// pointer could change.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMSubstitutedNumberEntrySortableCollection* Assign(SConfigStore.SUsers.CMSubstitutedNumberEntrySortableCollection* o,
                                                                                    SConfigStore.SUsers.CMSubstitutedNumberEntrySortableCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMSubstitutedNumberEntrySortableCollection

    #region SConfigStore.SUsers.CMPublicNumbersWithOwnersViewEntry

    /// <summary>
    /// The view-entry type is handled identically to plain entries; nothing here reads or writes
    /// through the pointers.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMPublicNumbersWithOwnersViewEntry* Assign(SConfigStore.SUsers.CMPublicNumbersWithOwnersViewEntry* o,SConfigStore.SUsers.CMPublicNumbersWithOwnersViewEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMPublicNumbersWithOwnersViewEntry

    #region SConfigStore.SUsers.CMPublicNumbersWithOwnersViewPrimaryCollection

    /// <summary>
    /// A caller may chain several copies into one primary collection object with Assign(Assign(p,
    /// a), b), which gives Copy(p, a) then Copy(p, b).
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMPublicNumbersWithOwnersViewPrimaryCollection* Assign(SConfigStore.SUsers.CMPublicNumbersWithOwnersViewPrimaryCollection* o,SConfigStore.SUsers.CMPublicNumbersWithOwnersViewPrimaryCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMPublicNumbersWithOwnersViewPrimaryCollection

    #region SConfigStore.SUsers.CMPublicNumbersWithOwnersViewEntrySortableCollection

    /// <summary>
    /// Long type name aside, this is the same two-argument overload, selected only when both
    /// arguments are of this exact pointer type.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMPublicNumbersWithOwnersViewEntrySortableCollection* Assign(SConfigStore.SUsers.CMPublicNumbersWithOwnersViewEntrySortableCollection* o,
                                                                                       SConfigStore.SUsers.CMPublicNumbersWithOwnersViewEntrySortableCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMPublicNumbersWithOwnersViewEntrySortableCollection

    #region SConfigStore.SUsers.CMInternalNumbersWithOwnersViewEntry

    /// <summary>
    /// For CMInternalNumbersWithOwnersViewEntry the cast cannot fail at run time, as pointer
    /// conversions are never checked.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMInternalNumbersWithOwnersViewEntry* Assign(SConfigStore.SUsers.CMInternalNumbersWithOwnersViewEntry* o,SConfigStore.SUsers.CMInternalNumbersWithOwnersViewEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMInternalNumbersWithOwnersViewEntry

    #region SConfigStore.SUsers.CMInternalNumbersWithOwnersViewPrimaryCollection

    /// <summary>
    /// This overload keeps no reference to either pointer after returning, so the objects' lifetime
    /// is managed entirely by the caller.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMInternalNumbersWithOwnersViewPrimaryCollection* Assign(SConfigStore.SUsers.CMInternalNumbersWithOwnersViewPrimaryCollection* o,SConfigStore.SUsers.CMInternalNumbersWithOwnersViewPrimaryCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMInternalNumbersWithOwnersViewPrimaryCollection

    #region SConfigStore.SUsers.CMInternalNumbersWithOwnersViewEntrySortableCollection

    /// <summary>
    /// Passing a CMInternalNumbersWithOwnersViewPrimaryCollection* here does not compile, even
    /// though the names share a prefix, because the pointer types differ.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMInternalNumbersWithOwnersViewEntrySortableCollection* Assign(SConfigStore.SUsers.CMInternalNumbersWithOwnersViewEntrySortableCollection* o,
                                                                                       SConfigStore.SUsers.CMInternalNumbersWithOwnersViewEntrySortableCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMInternalNumbersWithOwnersViewEntrySortableCollection

    #region SConfigStore.SUsers.CMFaxForwardingEntry

    /// <summary>
    /// CMFaxForwardingEntry uses the same three steps; a change to one overload's shape should be
    /// made across all of them to keep call sites consistent.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMFaxForwardingEntry* Assign(SConfigStore.SUsers.CMFaxForwardingEntry* o,SConfigStore.SUsers.CMFaxForwardingEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMFaxForwardingEntry

    #region SConfigStore.SUsers.CMFaxForwardingEntryCollection

    /// <summary>
    /// No conversion of values takes place; the method works on addresses only, and the caller
    /// decides which two objects are involved.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMFaxForwardingEntryCollection* Assign(SConfigStore.SUsers.CMFaxForwardingEntryCollection* o,SConfigStore.SUsers.CMFaxForwardingEntryCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }



    #endregion /SConfigStore.SUsers.CMFaxForwardingEntryCollection

    #region SConfigStore.SUsers.CMFaxForwardingEntrySortableCollection

    /// <summary>
    /// Returns the first argument, so assigning the result to a new variable gives an alias of o,
    /// not a separate object.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMFaxForwardingEntrySortableCollection* Assign(SConfigStore.SUsers.CMFaxForwardingEntrySortableCollection* o,
                                                                                    SConfigStore.SUsers.CMFaxForwardingEntrySortableCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMFaxForwardingEntrySortableCollection

    #region SConfigStore.SUsers.CMUserEmailAddressesEntry

    /// <summary>
    /// For CMUserEmailAddressesEntry the arguments reach Copy in the same order and with the same
    /// addresses as passed.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMUserEmailAddressesEntry* Assign(SConfigStore.SUsers.CMUserEmailAddressesEntry* o,SConfigStore.SUsers.CMUserEmailAddressesEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMUserEmailAddressesEntry

    #region SConfigStore.SUsers.CMUserEmailAddressesEntryCollection

    /// <summary>
    /// A caller that needs r back must keep its own copy of that pointer, since only o is returned.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMUserEmailAddressesEntryCollection* Assign(SConfigStore.SUsers.CMUserEmailAddressesEntryCollection* o,SConfigStore.SUsers.CMUserEmailAddressesEntryCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMUserEmailAddressesEntryCollection

    #region SConfigStore.SUsers.CMUserEmailAddressesEntrySortableCollection

    /// <summary>
    /// Overload resolution here depends on both arguments' static types being exactly
    /// SUsers.CMUserEmailAddressesEntrySortableCollection*.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMUserEmailAddressesEntrySortableCollection* Assign(SConfigStore.SUsers.CMUserEmailAddressesEntrySortableCollection* o,
                                                                                    SConfigStore.SUsers.CMUserEmailAddressesEntrySortableCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMUserEmailAddressesEntrySortableCollection

    #region SConfigStore.SUsers.CMUserSipCredentials

    /// <summary>
    /// CMUserSipCredentials is treated like any other type here: the pointers are reinterpreted and
    /// forwarded with no handling of their contents.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMUserSipCredentials* Assign(SConfigStore.SUsers.CMUserSipCredentials* o,SConfigStore.SUsers.CMUserSipCredentials* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMUserSipCredentials
    #region SConfigStore.SUsers.CMUserEntry

    /// <summary>
    /// Assign on two CMUserEntry* values runs Copy once; Assign(Assign(u, a), b) runs it twice,
    /// both times with u as the first argument.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMUserEntry* Assign(SConfigStore.SUsers.CMUserEntry* o,SConfigStore.SUsers.CMUserEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMUserEntry

    #region SConfigStore.SUsers.CMUserPrimaryCollection

    /// <summary>
    /// With a null o and a valid r, the outcome rests on Copy; this overload neither rejects the
    /// call nor returns r in o's place.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMUserPrimaryCollection* Assign(SConfigStore.SUsers.CMUserPrimaryCollection* o,SConfigStore.SUsers.CMUserPrimaryCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMUserPrimaryCollection

    #region SConfigStore.SUsers.CMUserEntrySortableCollection

    /// <summary>
    /// Unlike several sortable-collection overloads above, this signature sits on one line; the
    /// behaviour is the same.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMUserEntrySortableCollection* Assign(SConfigStore.SUsers.CMUserEntrySortableCollection* o,SConfigStore.SUsers.CMUserEntrySortableCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMUserEntrySortableCollection

    #region SConfigStore.SUsers.CMUserEnum

    /// <summary>
    /// The enum overload for SUsers behaves like the SGroups and SInternalNumbers enum overloads:
    /// cast, Copy, return o.
    /// </summary>
    internal static unsafe SConfigStore.SUsers.CMUserEnum* Assign(SConfigStore.SUsers.CMUserEnum* o,SConfigStore.SUsers.CMUserEnum* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SUsers.CMUserEnum

    #region SConfigStore.SPortBundle.CMPortEntry

    /// <summary>
    /// First overload for the SPortBundle types; CMPortEntry pointers bind here and nowhere else in
    /// this file.
    /// </summary>
    internal static unsafe SConfigStore.SPortBundle.CMPortEntry* Assign(SConfigStore.SPortBundle.CMPortEntry* o,SConfigStore.SPortBundle.CMPortEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SPortBundle.CMPortEntry

    #region SConfigStore.SPortBundle.CMPortEntryCollection

    /// <summary>
    /// The call cannot distinguish a real CMPortEntryCollection from memory cast to that type by
    /// the caller, since the cast adds no check.
    /// </summary>
    internal static unsafe SConfigStore.SPortBundle.CMPortEntryCollection* Assign(SConfigStore.SPortBundle.CMPortEntryCollection* o,SConfigStore.SPortBundle.CMPortEntryCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SPortBundle.CMPortEntryCollection

    #region SConfigStore.SPortBundle.CMPortEntrySortableCollection

    /// <summary>
    /// Returning o after Copy keeps the call usable where a CMPortEntrySortableCollection* value is
    /// expected.
    /// </summary>
    internal static unsafe SConfigStore.SPortBundle.CMPortEntrySortableCollection* Assign(SConfigStore.SPortBundle.CMPortEntrySortableCollection* o,SConfigStore.SPortBundle.CMPortEntrySortableCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SPortBundle.CMPortEntrySortableCollection

    #region SConfigStore.SPortBundle.CMPortBundleLineOutNumReplEntry

    /// <summary>
    /// CMPortBundleLineOutNumReplEntry pointers are reinterpreted as CMObject* exactly as in every
    /// other overload.
    /// </summary>
    internal static unsafe SConfigStore.SPortBundle.CMPortBundleLineOutNumReplEntry* Assign(SConfigStore.SPortBundle.CMPortBundleLineOutNumReplEntry* o,SConfigStore.SPortBundle.CMPortBundleLineOutNumReplEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SPortBundle.CMPortBundleLineOutNumReplEntry

    #region SConfigStore.SPortBundle.CMPortBundleLineOutNumReplEntryCollection

    /// <summary>
    /// Two different CMPortBundleLineOutNumReplEntryCollection objects, or the same one twice, are
    /// both accepted without comment.
    /// </summary>
    internal static unsafe SConfigStore.SPortBundle.CMPortBundleLineOutNumReplEntryCollection* Assign(SConfigStore.SPortBundle.CMPortBundleLineOutNumReplEntryCollection* o,SConfigStore.SPortBundle.CMPortBundleLineOutNumReplEntryCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SPortBundle.CMPortBundleLineOutNumReplEntryCollection

    #region SConfigStore.SPortBundle.CMPortBundleLineOutNumReplEntrySortableCollection

    /// <summary>
    /// The extra indentation of r is layout only; the overload is selected and behaves like the
    /// one-line forms.
    /// </summary>
    internal static unsafe SConfigStore.SPortBundle.CMPortBundleLineOutNumReplEntrySortableCollection* Assign(SConfigStore.SPortBundle.CMPortBundleLineOutNumReplEntrySortableCollection* o,
                                                                                                   SConfigStore.SPortBundle.CMPortBundleLineOutNumReplEntrySortableCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SPortBundle.CMPortBundleLineOutNumReplEntrySortableCollection

    #region SConfigStore.SPortBundle.CMPortNumberRangeEntry

    /// <summary>
    /// No range or value in CMPortNumberRangeEntry is inspected here; only the two addresses move
    /// on to Copy.
    /// </summary>
    internal static unsafe SConfigStore.SPortBundle.CMPortNumberRangeEntry* Assign(SConfigStore.SPortBundle.CMPortNumberRangeEntry* o,SConfigStore.SPortBundle.CMPortNumberRangeEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SPortBundle.CMPortNumberRangeEntry

    #region SConfigStore.SPortBundle.CMPortNumberRangeEntryCollection

    /// <summary>
    /// Returning o means a null first argument comes back as null when Copy does not throw, the
    /// same as in the other overloads.
    /// </summary>
    internal static unsafe SConfigStore.SPortBundle.CMPortNumberRangeEntryCollection* Assign(SConfigStore.SPortBundle.CMPortNumberRangeEntryCollection* o,SConfigStore.SPortBundle.CMPortNumberRangeEntryCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SPortBundle.CMPortNumberRangeEntryCollection

    #region SConfigStore.SPortBundle.CMPortNumberRangeEntrySortableCollection

    /// <summary>
    /// A call mixing this type with CMPortNumberRangeEntry* is a compile error, which keeps
    /// collections and entries from being paired by mistake.
    /// </summary>
    internal static unsafe SConfigStore.SPortBundle.CMPortNumberRangeEntrySortableCollection* Assign(SConfigStore.SPortBundle.CMPortNumberRangeEntrySortableCollection* o,
                                                                                     SConfigStore.SPortBundle.CMPortNumberRangeEntrySortableCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SPortBundle.CMPortNumberRangeEntrySortableCollection

    #region SConfigStore.SPortBundle.CMRoutedNumberEntry

    /// <summary>
    /// CMRoutedNumberEntry uses the same two casts and one call; the method has no branch on its
    /// inputs.
    /// </summary>
    internal static unsafe SConfigStore.SPortBundle.CMRoutedNumberEntry* Assign(SConfigStore.SPortBundle.CMRoutedNumberEntry* o,SConfigStore.SPortBundle.CMRoutedNumberEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }



    #endregion /SConfigStore.SPortBundle.CMRoutedNumberEntry

    #region SConfigStore.SPortBundle.CMRoutedNumberEntryCollection

    /// <summary>
    /// The result is the same pointer value given as o, so comparing it with o always yields
    /// equality after a normal return.
    /// </summary>
    internal static unsafe SConfigStore.SPortBundle.CMRoutedNumberEntryCollection* Assign(SConfigStore.SPortBundle.CMRoutedNumberEntryCollection* o,SConfigStore.SPortBundle.CMRoutedNumberEntryCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SPortBundle.CMRoutedNumberEntryCollection

    #region SConfigStore.SPortBundle.CMRoutedNumberEntrySortableCollection

    /// <summary>
    /// This sortable-collection overload is bound only by the exact pointer type; any other
    /// collection of routed numbers needs its own.
    /// </summary>
    internal static unsafe SConfigStore.SPortBundle.CMRoutedNumberEntrySortableCollection* Assign(SConfigStore.SPortBundle.CMRoutedNumberEntrySortableCollection* o,
                                                                                     SConfigStore.SPortBundle.CMRoutedNumberEntrySortableCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SPortBundle.CMRoutedNumberEntrySortableCollection

    #region SConfigStore.SPortBundle.CMTimeSliceEntry

    /// <summary>
    /// CMTimeSliceEntry is forwarded by address; nothing here depends on the object's size or
    /// layout.
    /// </summary>
    internal static unsafe SConfigStore.SPortBundle.CMTimeSliceEntry* Assign(SConfigStore.SPortBundle.CMTimeSliceEntry* o,SConfigStore.SPortBundle.CMTimeSliceEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SPortBundle.CMTimeSliceEntry

    #region SConfigStore.SPortBundle.CMTimeSliceEntryCollection

    /// <summary>
    /// Chaining such as Assign(t, Assign(u, v)) runs Copy(u, v) first and then Copy(t, u), since
    /// arguments are evaluated before the outer call.
    /// </summary>
    internal static unsafe SConfigStore.SPortBundle.CMTimeSliceEntryCollection* Assign(SConfigStore.SPortBundle.CMTimeSliceEntryCollection* o,SConfigStore.SPortBundle.CMTimeSliceEntryCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SPortBundle.CMTimeSliceEntryCollection

    #region SConfigStore.SPortBundle.CMTimeSliceEntrySortableCollection

    /// <summary>
    /// Any caller-supplied pointers reach Copy in a single call, so a failure in Copy leaves no
    /// partial work from this method to undo.
    /// </summary>
    internal static unsafe SConfigStore.SPortBundle.CMTimeSliceEntrySortableCollection* Assign(SConfigStore.SPortBundle.CMTimeSliceEntrySortableCollection* o,
                                                                                     SConfigStore.SPortBundle.CMTimeSliceEntrySortableCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SPortBundle.CMTimeSliceEntrySortableCollection

    #region SConfigStore.SPortBundle.CMPortBundleEntry

    /// <summary>
    /// CMPortBundleEntry follows the same cast, Copy and return steps, with the pointer types fixed
    /// by the signature.
    /// </summary>
    internal static unsafe SConfigStore.SPortBundle.CMPortBundleEntry* Assign(SConfigStore.SPortBundle.CMPortBundleEntry* o,SConfigStore.SPortBundle.CMPortBundleEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SPortBundle.CMPortBundleEntry

    #region SConfigStore.SPortBundle.CMPortBundleEnum

    /// <summary>
    /// The SPortBundle enum overload is resolved independently of the other enum overloads because
    /// each names a different pointer type.
    /// </summary>
    internal static unsafe SConfigStore.SPortBundle.CMPortBundleEnum* Assign(SConfigStore.SPortBundle.CMPortBundleEnum* o,SConfigStore.SPortBundle.CMPortBundleEnum* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SPortBundle.CMPortBundleEnum

    #region SConfigStore.SPortBundle.CMPortBundlePrimaryCollection

    /// <summary>
    /// A null literal for both arguments would be ambiguous across the file; cast one to
    /// CMPortBundlePrimaryCollection* to pick this overload.
    /// </summary>
    internal static unsafe SConfigStore.SPortBundle.CMPortBundlePrimaryCollection* Assign(SConfigStore.SPortBundle.CMPortBundlePrimaryCollection* o,SConfigStore.SPortBundle.CMPortBundlePrimaryCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SPortBundle.CMPortBundlePrimaryCollection

    #region SConfigStore.SPortBundle.CMPortBundleEntrySortableCollection

    /// <summary>
    /// Like every overload here, it returns o and uses no field or static state of Module1.
    /// </summary>
    internal static unsafe SConfigStore.SPortBundle.CMPortBundleEntrySortableCollection* Assign(SConfigStore.SPortBundle.CMPortBundleEntrySortableCollection* o,
                                                                                     SConfigStore.SPortBundle.CMPortBundleEntrySortableCollection* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SPortBundle.CMPortBundleEntrySortableCollection

    #region SConfigStore.SPortBundle.CMPortBundleParameterEntry

    /// <summary>
    /// Last overload of the set; a CMPortBundleParameterEntry pair is reinterpreted as CMObject*,
    /// passed to Copy in the order o then r, and o is returned.
    /// </summary>
    internal static unsafe SConfigStore.SPortBundle.CMPortBundleParameterEntry* Assign(SConfigStore.SPortBundle.CMPortBundleParameterEntry* o,SConfigStore.SPortBundle.CMPortBundleParameterEntry* r)
        {
        Copy((CMObject*)o,(CMObject*)r);
        return o;
        }


    #endregion /SConfigStore.SPortBundle.CMPortBundleParameterEntry
    #endregion /Methods
    }
