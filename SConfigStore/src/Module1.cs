/*
 * Module1 gathers helpers that assign and release native-layout objects reached through raw
 * pointers. Three extern entry points use the Cdecl convention, record the last error and skip the
 * unmanaged-code permission stack walk; the Release overloads below call them. Every CM-prefixed
 * Assign casts both pointers to CMObject, passes them to one shared Copy routine and returns the
 * first pointer. The std.l overload runs aojs on the target before atca, and the q overload
 * replaces the object held by a GCHandle stored at the start of o. Releasing a std.dc or std.ei
 * runs btru, then delete on the stored block, then clears that field.
 */
using System;

partial class Module1
{
    /// <summary>
    /// Native entry point that takes a container through its _Container_base12 base. The Release
    /// overloads of std.de and std.ej use it, and neither frees memory afterward.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged),
     System.Runtime.InteropServices.DllImport("", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "",
        SetLastError = true), System.Security.SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void btrt(std._Container_base12* p0);

    /// <summary>
    /// Native entry point called by the std.dc and std.ei Release overloads before they free the
    /// container's owned block, so it must still see valid memory.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged),
     System.Runtime.InteropServices.DllImport("", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "",
        SetLastError = true), System.Security.SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void btru(std._Container_base12* p0);

    /// <summary>
    /// Frees a block given only as an untyped address. The std.dc and std.ei Release overloads pass
    /// it the value read from the container's first 8 bytes after btru has run, and then write 0
    /// back into those bytes; delete never receives the container pointer itself.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged),
     System.Runtime.InteropServices.DllImport("", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "",
        SetLastError = true), System.Security.SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void delete(void* p0);

    /// <summary>
    /// Copy-assignment for CMForwardingParameterList. Both pointers are cast to the shared CMObject
    /// base and Copy does the copy, so this only works while CMObject is the first or only base of
    /// the type. Returns o for chaining.
    /// </summary>
    internal unsafe static SConfigStore.SAdmin.CMForwardingParameterList* Assign(SConfigStore.SAdmin.CMForwardingParameterList* o, SConfigStore.SAdmin.CMForwardingParameterList* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        // Returning o rather than r makes the call usable as an expression: Assign(a, Assign(b,
        // c)) runs Copy on b and c first, then uses the returned b as the source for a.
        return o;
    }
    /// <summary>
    /// Copy-assignment through the CMObject base, the same pattern as the one above. Whether o == r is
    /// handled is up to Copy, since nothing is checked here.
    /// </summary>
    internal unsafe static SConfigStore.SAdmin.CMForwardingParameters* Assign(SConfigStore.SAdmin.CMForwardingParameters* o, SConfigStore.SAdmin.CMForwardingParameters* r)
    {
        // Neither pointer is tested before the casts, so a null o or r reaches Copy as a null
        // CMObject*; nothing in this method can fail before Copy is called.
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// Copy-assignment through Copy on the CMObject base. Any data the derived type adds beyond
    /// CMObject is copied only if Copy covers it.
    /// </summary>
    internal unsafe static SConfigStore.SAdmin.CMClientSettingParameters* Assign(SConfigStore.SAdmin.CMClientSettingParameters* o, SConfigStore.SAdmin.CMClientSettingParameters* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// Overloads are chosen by the static pointer type, so a CMSingleBulkAdminResult* goes to its
    /// own overload below even though both bodies are the same Copy call; the language has no
    /// implicit conversion between these two pointer types.
    /// </summary>
    internal unsafe static SConfigStore.SAdmin.CMBulkAdminResult* Assign(SConfigStore.SAdmin.CMBulkAdminResult* o, SConfigStore.SAdmin.CMBulkAdminResult* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// The casts keep the addresses unchanged, so Copy works through exactly the addresses of o and
    /// r; when both are the same address, Copy receives that address twice.
    /// </summary>
    internal unsafe static SConfigStore.SAdmin.CMSingleBulkAdminResult* Assign(SConfigStore.SAdmin.CMSingleBulkAdminResult* o, SConfigStore.SAdmin.CMSingleBulkAdminResult* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// The same CMObject-based copy-assignment, for the result list type. Element handling is
    /// whatever Copy does for the base.
    /// </summary>
    internal unsafe static SConfigStore.SAdmin.CMBulkAdminResultList* Assign(SConfigStore.SAdmin.CMBulkAdminResultList* o, SConfigStore.SAdmin.CMBulkAdminResultList* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        // o comes back whatever the list holds; the number of elements plays no part in this
        // method.
        return o;
    }
    /// <summary>
    /// The casts accept any pointer, so nothing here confirms that o and r really point at this
    /// type; an object of another CM type cast at the call site still reaches Copy as is.
    /// </summary>
    internal unsafe static SConfigStore.SAdmin.CMTenantPbxInstanceResellerInfo* Assign(SConfigStore.SAdmin.CMTenantPbxInstanceResellerInfo* o, SConfigStore.SAdmin.CMTenantPbxInstanceResellerInfo* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// Unlike the CM overloads, this one does not go through Copy: it calls aojs on the target and
    /// then atca with target and source, and returns o so calls can chain.
    /// </summary>
    internal unsafe static std.l* Assign(std.l* o, std.l* _Right)
    {
        // When both pointers hold the same address, aojs and atca are both skipped and o comes
        // back untouched, so atca is never handed a source that aojs has just been applied to as
        // the target.
        if (o != _Right)
        {
            // The order is fixed: aojs is applied to o with the arguments true and 0, and only
            // after that does atca receive o and _Right.
            aojs(o, true, 0ul);
            atca(o, _Right);
        }
        // Both branches reach this return, so a self-assignment and a real assignment look the
        // same to the caller.
        return o;
    }
    /// <summary>
    /// Stores a managed object through a handle held by a native-layout q: the first 8 bytes of o
    /// hold a GCHandle value, and only that handle's Target changes. o itself is never written, so
    /// its handle value stays the same. SecurityCritical marks the method for the runtime's
    /// security model, and DebuggerStepThrough makes the debugger step over it.
    /// </summary>
    [System.Security.SecurityCritical,
     System.Diagnostics.DebuggerStepThrough]
    internal unsafe static q* Assign(q* o, object t)
    {
        // The handle value is read as a full 64-bit long at offset 0, so it must have been stored
        // there at that width.
        IntPtr intPtr = new IntPtr(*(long*)(o));
        // The explicit conversion rebuilds a GCHandle from that value, which therefore has to come
        // from an earlier GCHandle allocation that has not yet been freed.
        System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
        // Example: if o holds handle H whose Target is X, after Assign(o, t) o still holds H and
        // H's Target is t; X is no longer reachable through H, and no new handle is allocated.
        gCHandle.Target = t;
        // Returning o, not the handle or t, keeps the same chaining form as the other Assign
        // overloads.
        return o;
    }
    /// <summary>
    /// Returns without reading o, so any pointer, null included, is accepted and nothing changes.
    /// </summary>
    internal unsafe static void Release(std.da* o)
    {
    }
    /// <summary>
    /// Intentionally empty, like the std.da one; std.db owns nothing that has to be released here.
    /// </summary>
    internal unsafe static void Release(std.db* o)
    {
    }
    /// <summary>
    /// o is reinterpreted as std._Container_base12* with no address adjustment, so btrt works on
    /// the bytes at the very start of the std.de object.
    /// </summary>
    internal unsafe static void Release(std.de* o)
    {
        // Only the base-container call is made for std.de; unlike the std.dc Release, no owned
        // block is freed and no field is reset.
        btrt((std._Container_base12*)o);
    }
    internal unsafe static void Release(std.dc* o)
    {
        // As with std.de, the cast keeps the address of o, so btru sees the container base at
        // offset 0 while the owned block is still allocated.
        btru((std._Container_base12*)o);
        // Example: if the first 8 bytes of o hold address A, delete receives A and frees that
        // block, not o itself; the next line writes 0 there, so a later Release on the same std.dc
        // hands 0 to delete instead of A.
        delete((void*)(*(long*)(o)));
        *(long*)(o) = 0L;
    }
    /// <summary>
    /// Change-management types from here on follow one pattern: assignment casts both sides to
    /// CMObject, calls Copy, and returns the target. A new subscription or event-args type needs
    /// the same three steps.
    /// </summary>
    internal unsafe static SConfigStore.SChangeManagement.CMDataCacheSubscription* Assign(SConfigStore.SChangeManagement.CMDataCacheSubscription* o, SConfigStore.SChangeManagement.CMDataCacheSubscription* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// Subscriptions and their event-args types get separate overloads; C# has no implicit
    /// conversion between different pointer types, so a subscription pointer paired with an
    /// event-args pointer matches none of them.
    /// </summary>
    internal unsafe static SConfigStore.SChangeManagement.CMPortLEDSubscription* Assign(SConfigStore.SChangeManagement.CMPortLEDSubscription* o, SConfigStore.SChangeManagement.CMPortLEDSubscription* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMActivatePortLedEventArgs* Assign(SConfigStore.SChangeManagement.CMActivatePortLedEventArgs* o, SConfigStore.SChangeManagement.CMActivatePortLedEventArgs* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMForwardingSubscription* Assign(SConfigStore.SChangeManagement.CMForwardingSubscription* o, SConfigStore.SChangeManagement.CMForwardingSubscription* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMForwardingEventArgs* Assign(SConfigStore.SChangeManagement.CMForwardingEventArgs* o, SConfigStore.SChangeManagement.CMForwardingEventArgs* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMUserAndInternalsSubscription* Assign(SConfigStore.SChangeManagement.CMUserAndInternalsSubscription* o, SConfigStore.SChangeManagement.CMUserAndInternalsSubscription* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMUserAndInternalsEventArgs* Assign(SConfigStore.SChangeManagement.CMUserAndInternalsEventArgs* o, SConfigStore.SChangeManagement.CMUserAndInternalsEventArgs* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// Global config, media config, recording config and FTP config each have a subscription
    /// overload and an event-args overload; all eight bodies are the same single Copy call.
    /// </summary>
    internal unsafe static SConfigStore.SChangeManagement.CMGlobalConfigSubscription* Assign(SConfigStore.SChangeManagement.CMGlobalConfigSubscription* o, SConfigStore.SChangeManagement.CMGlobalConfigSubscription* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMGlobalConfigEventArgs* Assign(SConfigStore.SChangeManagement.CMGlobalConfigEventArgs* o, SConfigStore.SChangeManagement.CMGlobalConfigEventArgs* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMUserCertificateSubscription* Assign(SConfigStore.SChangeManagement.CMUserCertificateSubscription* o, SConfigStore.SChangeManagement.CMUserCertificateSubscription* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMUserCertificateEventArgs* Assign(SConfigStore.SChangeManagement.CMUserCertificateEventArgs* o, SConfigStore.SChangeManagement.CMUserCertificateEventArgs* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMGlobalMediaConfigSubscription* Assign(SConfigStore.SChangeManagement.CMGlobalMediaConfigSubscription* o, SConfigStore.SChangeManagement.CMGlobalMediaConfigSubscription* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMGlobalMediaConfigEventArgs* Assign(SConfigStore.SChangeManagement.CMGlobalMediaConfigEventArgs* o, SConfigStore.SChangeManagement.CMGlobalMediaConfigEventArgs* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMGlobalRecordingConfigSubscription* Assign(SConfigStore.SChangeManagement.CMGlobalRecordingConfigSubscription* o, SConfigStore.SChangeManagement.CMGlobalRecordingConfigSubscription* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMGlobalRecordingConfigEventArgs* Assign(SConfigStore.SChangeManagement.CMGlobalRecordingConfigEventArgs* o, SConfigStore.SChangeManagement.CMGlobalRecordingConfigEventArgs* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMPortHostEnabledSubscription* Assign(SConfigStore.SChangeManagement.CMPortHostEnabledSubscription* o, SConfigStore.SChangeManagement.CMPortHostEnabledSubscription* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMPortHostEnabledEventArgs* Assign(SConfigStore.SChangeManagement.CMPortHostEnabledEventArgs* o, SConfigStore.SChangeManagement.CMPortHostEnabledEventArgs* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMPortSubscription* Assign(SConfigStore.SChangeManagement.CMPortSubscription* o, SConfigStore.SChangeManagement.CMPortSubscription* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMPortEventArgs* Assign(SConfigStore.SChangeManagement.CMPortEventArgs* o, SConfigStore.SChangeManagement.CMPortEventArgs* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMUserMediaSubscription* Assign(SConfigStore.SChangeManagement.CMUserMediaSubscription* o, SConfigStore.SChangeManagement.CMUserMediaSubscription* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMUserMediaEventArgs* Assign(SConfigStore.SChangeManagement.CMUserMediaEventArgs* o, SConfigStore.SChangeManagement.CMUserMediaEventArgs* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMUserRemoteInquirySubscription* Assign(SConfigStore.SChangeManagement.CMUserRemoteInquirySubscription* o, SConfigStore.SChangeManagement.CMUserRemoteInquirySubscription* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMUserRemoteInquiryEventArgs* Assign(SConfigStore.SChangeManagement.CMUserRemoteInquiryEventArgs* o, SConfigStore.SChangeManagement.CMUserRemoteInquiryEventArgs* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMVoicemailCounterSubscription* Assign(SConfigStore.SChangeManagement.CMVoicemailCounterSubscription* o, SConfigStore.SChangeManagement.CMVoicemailCounterSubscription* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMVoicemailCounterEventArgs* Assign(SConfigStore.SChangeManagement.CMVoicemailCounterEventArgs* o, SConfigStore.SChangeManagement.CMVoicemailCounterEventArgs* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMInternalNumberSubscription* Assign(SConfigStore.SChangeManagement.CMInternalNumberSubscription* o, SConfigStore.SChangeManagement.CMInternalNumberSubscription* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMInternalNumberEventArgs* Assign(SConfigStore.SChangeManagement.CMInternalNumberEventArgs* o, SConfigStore.SChangeManagement.CMInternalNumberEventArgs* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMUserStaticSubscription* Assign(SConfigStore.SChangeManagement.CMUserStaticSubscription* o, SConfigStore.SChangeManagement.CMUserStaticSubscription* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMUserStaticEventArgs* Assign(SConfigStore.SChangeManagement.CMUserStaticEventArgs* o, SConfigStore.SChangeManagement.CMUserStaticEventArgs* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMMembershipSubscription* Assign(SConfigStore.SChangeManagement.CMMembershipSubscription* o, SConfigStore.SChangeManagement.CMMembershipSubscription* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMMembershipEventArgs* Assign(SConfigStore.SChangeManagement.CMMembershipEventArgs* o, SConfigStore.SChangeManagement.CMMembershipEventArgs* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMSignalRelationSubscription* Assign(SConfigStore.SChangeManagement.CMSignalRelationSubscription* o, SConfigStore.SChangeManagement.CMSignalRelationSubscription* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMSignalRelationEventArgs* Assign(SConfigStore.SChangeManagement.CMSignalRelationEventArgs* o, SConfigStore.SChangeManagement.CMSignalRelationEventArgs* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMSubstituteNumberSubscription* Assign(SConfigStore.SChangeManagement.CMSubstituteNumberSubscription* o, SConfigStore.SChangeManagement.CMSubstituteNumberSubscription* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMSubstituteNumberEventArgs* Assign(SConfigStore.SChangeManagement.CMSubstituteNumberEventArgs* o, SConfigStore.SChangeManagement.CMSubstituteNumberEventArgs* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMPhoneControllerSubscription* Assign(SConfigStore.SChangeManagement.CMPhoneControllerSubscription* o, SConfigStore.SChangeManagement.CMPhoneControllerSubscription* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMNumberProfileSubscription* Assign(SConfigStore.SChangeManagement.CMNumberProfileSubscription* o, SConfigStore.SChangeManagement.CMNumberProfileSubscription* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMProviderProfileSubscription* Assign(SConfigStore.SChangeManagement.CMProviderProfileSubscription* o, SConfigStore.SChangeManagement.CMProviderProfileSubscription* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// The generic subscription sits next to CMGenericCallEventArgs, whose name differs from the
    /// subscription's; overload choice still rests only on each pointer's declared type.
    /// </summary>
    internal unsafe static SConfigStore.SChangeManagement.CMGenericSubscription* Assign(SConfigStore.SChangeManagement.CMGenericSubscription* o, SConfigStore.SChangeManagement.CMGenericSubscription* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMGenericCallEventArgs* Assign(SConfigStore.SChangeManagement.CMGenericCallEventArgs* o, SConfigStore.SChangeManagement.CMGenericCallEventArgs* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMGlobalFtpConfigSubscription* Assign(SConfigStore.SChangeManagement.CMGlobalFtpConfigSubscription* o, SConfigStore.SChangeManagement.CMGlobalFtpConfigSubscription* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMGlobalFtpConfigEventArgs* Assign(SConfigStore.SChangeManagement.CMGlobalFtpConfigEventArgs* o, SConfigStore.SChangeManagement.CMGlobalFtpConfigEventArgs* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMCtiSubscription* Assign(SConfigStore.SChangeManagement.CMCtiSubscription* o, SConfigStore.SChangeManagement.CMCtiSubscription* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMCtiEventArgs* Assign(SConfigStore.SChangeManagement.CMCtiEventArgs* o, SConfigStore.SChangeManagement.CMCtiEventArgs* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMOfficeUCSubscription* Assign(SConfigStore.SChangeManagement.CMOfficeUCSubscription* o, SConfigStore.SChangeManagement.CMOfficeUCSubscription* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMOfficeUCEventArgs* Assign(SConfigStore.SChangeManagement.CMOfficeUCEventArgs* o, SConfigStore.SChangeManagement.CMOfficeUCEventArgs* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMUserSipCredentialsSubscription* Assign(SConfigStore.SChangeManagement.CMUserSipCredentialsSubscription* o, SConfigStore.SChangeManagement.CMUserSipCredentialsSubscription* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMUserSipCredentialsEventArgs* Assign(SConfigStore.SChangeManagement.CMUserSipCredentialsEventArgs* o, SConfigStore.SChangeManagement.CMUserSipCredentialsEventArgs* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// The CMT-prefixed types from here to CMTCtiSetting share the cast-and-Copy body of the
    /// subscription and event-args types; nothing in these overloads tells them apart beyond the
    /// pointer type.
    /// </summary>
    internal unsafe static SConfigStore.SChangeManagement.CMTForwardingConfig* Assign(SConfigStore.SChangeManagement.CMTForwardingConfig* o, SConfigStore.SChangeManagement.CMTForwardingConfig* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMTGlobalConfig* Assign(SConfigStore.SChangeManagement.CMTGlobalConfig* o, SConfigStore.SChangeManagement.CMTGlobalConfig* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMTGlobalMediaConfig* Assign(SConfigStore.SChangeManagement.CMTGlobalMediaConfig* o, SConfigStore.SChangeManagement.CMTGlobalMediaConfig* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMTRecordingConfig* Assign(SConfigStore.SChangeManagement.CMTRecordingConfig* o, SConfigStore.SChangeManagement.CMTRecordingConfig* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMTPortHostEnabled* Assign(SConfigStore.SChangeManagement.CMTPortHostEnabled* o, SConfigStore.SChangeManagement.CMTPortHostEnabled* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMTUserMediaConfig* Assign(SConfigStore.SChangeManagement.CMTUserMediaConfig* o, SConfigStore.SChangeManagement.CMTUserMediaConfig* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMTRemoteInquiry* Assign(SConfigStore.SChangeManagement.CMTRemoteInquiry* o, SConfigStore.SChangeManagement.CMTRemoteInquiry* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMTVoicemailCounter* Assign(SConfigStore.SChangeManagement.CMTVoicemailCounter* o, SConfigStore.SChangeManagement.CMTVoicemailCounter* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMTUserStatic* Assign(SConfigStore.SChangeManagement.CMTUserStatic* o, SConfigStore.SChangeManagement.CMTUserStatic* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMTInternalNumber* Assign(SConfigStore.SChangeManagement.CMTInternalNumber* o, SConfigStore.SChangeManagement.CMTInternalNumber* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMTMembership* Assign(SConfigStore.SChangeManagement.CMTMembership* o, SConfigStore.SChangeManagement.CMTMembership* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMTSignalRelation* Assign(SConfigStore.SChangeManagement.CMTSignalRelation* o, SConfigStore.SChangeManagement.CMTSignalRelation* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMTSubstitutedNumber* Assign(SConfigStore.SChangeManagement.CMTSubstitutedNumber* o, SConfigStore.SChangeManagement.CMTSubstitutedNumber* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMTGlobalFirmware* Assign(SConfigStore.SChangeManagement.CMTGlobalFirmware* o, SConfigStore.SChangeManagement.CMTGlobalFirmware* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMTCtiSetting* Assign(SConfigStore.SChangeManagement.CMTCtiSetting* o, SConfigStore.SChangeManagement.CMTCtiSetting* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// The same as the std.de Release, for std.ej: only the base-container call, with no free.
    /// </summary>
    internal unsafe static void Release(std.ej* o)
    {
        // btrt is the only step: o is not dereferenced here, so its first field keeps whatever
        // value it had and is not reset to 0 as in the std.ei overload.
        btrt((std._Container_base12*)o);
    }
    /// <summary>
    /// The same release sequence as the std.dc Release, for std.ei. btru runs first, then the owned
    /// block is freed, then the field is zeroed so a second call cannot free it again.
    /// </summary>
    internal unsafe static void Release(std.ei* o)
    {
        btru((std._Container_base12*)o);
        // The read is 8 bytes wide, matching the 8-byte 0L written after it, so the field whose
        // address is freed and the field cleared are the same one.
        delete((void*)(*(long*)(o)));
        *(long*)(o) = 0L;
    }
    /// <summary>
    /// Each phonebook overload returns o with its own pointer type, so a caller holding a
    /// CMEditablePhonebookEntry* gets an entry pointer back without casting from CMObject*.
    /// </summary>
    internal unsafe static SConfigStore.SEditablePhonebook.CMEditablePhonebookEntry* Assign(SConfigStore.SEditablePhonebook.CMEditablePhonebookEntry* o, SConfigStore.SEditablePhonebook.CMEditablePhonebookEntry* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// For collections, the copy is a single Copy call on the base; no per-element loop runs here.
    /// </summary>
    internal unsafe static SConfigStore.SEditablePhonebook.CMEditablePhonebookPrimaryCollection* Assign(SConfigStore.SEditablePhonebook.CMEditablePhonebookPrimaryCollection* o, SConfigStore.SEditablePhonebook.CMEditablePhonebookPrimaryCollection* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SEditablePhonebook.CMEditablePhonebookEnum* Assign(SConfigStore.SEditablePhonebook.CMEditablePhonebookEnum* o, SConfigStore.SEditablePhonebook.CMEditablePhonebookEnum* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SEditablePhonebook.CMEditablePhonebookEntrySortableCollection* Assign(SConfigStore.SEditablePhonebook.CMEditablePhonebookEntrySortableCollection* o, SConfigStore.SEditablePhonebook.CMEditablePhonebookEntrySortableCollection* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// The four facade overloads (server, admin, client, printer gateway) have identical bodies;
    /// only the pointer type the caller passes decides which one runs, and each ends in the same
    /// Copy call.
    /// </summary>
    internal unsafe static SConfigStore.SFaxServer.CMFaxServerFacade* Assign(SConfigStore.SFaxServer.CMFaxServerFacade* o, SConfigStore.SFaxServer.CMFaxServerFacade* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMFaxAdminFacade* Assign(SConfigStore.SFaxServer.CMFaxAdminFacade* o, SConfigStore.SFaxServer.CMFaxAdminFacade* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMFaxClientFacade* Assign(SConfigStore.SFaxServer.CMFaxClientFacade* o, SConfigStore.SFaxServer.CMFaxClientFacade* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMFaxPrinterGatewayFacade* Assign(SConfigStore.SFaxServer.CMFaxPrinterGatewayFacade* o, SConfigStore.SFaxServer.CMFaxPrinterGatewayFacade* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMFaxServerInfo* Assign(SConfigStore.SFaxServer.CMFaxServerInfo* o, SConfigStore.SFaxServer.CMFaxServerInfo* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// For the callback subscription and the callback event-args types that follow, the return
    /// value is o regardless of what Copy does, because nothing Copy returns is used.
    /// </summary>
    internal unsafe static SConfigStore.SFaxServer.CMFaxServerCallbackSubscription* Assign(SConfigStore.SFaxServer.CMFaxServerCallbackSubscription* o, SConfigStore.SFaxServer.CMFaxServerCallbackSubscription* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMControlFaxChannelCallbackEventArgs* Assign(SConfigStore.SFaxServer.CMControlFaxChannelCallbackEventArgs* o, SConfigStore.SFaxServer.CMControlFaxChannelCallbackEventArgs* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMControlFaxJobCallbackEventArgs* Assign(SConfigStore.SFaxServer.CMControlFaxJobCallbackEventArgs* o, SConfigStore.SFaxServer.CMControlFaxJobCallbackEventArgs* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMFaxServerConfigCallbackEventArgs* Assign(SConfigStore.SFaxServer.CMFaxServerConfigCallbackEventArgs* o, SConfigStore.SFaxServer.CMFaxServerConfigCallbackEventArgs* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMFaxJobStatusEntry* Assign(SConfigStore.SFaxServer.CMFaxJobStatusEntry* o, SConfigStore.SFaxServer.CMFaxJobStatusEntry* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMFaxJobStatusEntrySortableCollection* Assign(SConfigStore.SFaxServer.CMFaxJobStatusEntrySortableCollection* o, SConfigStore.SFaxServer.CMFaxJobStatusEntrySortableCollection* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMFaxJobStatusPrimaryCollection* Assign(SConfigStore.SFaxServer.CMFaxJobStatusPrimaryCollection* o, SConfigStore.SFaxServer.CMFaxJobStatusPrimaryCollection* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMFaxServerConfigPrimaryCollection* Assign(SConfigStore.SFaxServer.CMFaxServerConfigPrimaryCollection* o, SConfigStore.SFaxServer.CMFaxServerConfigPrimaryCollection* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMFaxServerConfigEntrySortableCollection* Assign(SConfigStore.SFaxServer.CMFaxServerConfigEntrySortableCollection* o, SConfigStore.SFaxServer.CMFaxServerConfigEntrySortableCollection* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// CMFaxServerConfigEntry has its own overload, apart from the primary and sortable config
    /// collections above it, and the method touches only the two objects it is given.
    /// </summary>
    internal unsafe static SConfigStore.SFaxServer.CMFaxServerConfigEntry* Assign(SConfigStore.SFaxServer.CMFaxServerConfigEntry* o, SConfigStore.SFaxServer.CMFaxServerConfigEntry* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMFaxPrinterEntrySortableCollection* Assign(SConfigStore.SFaxServer.CMFaxPrinterEntrySortableCollection* o, SConfigStore.SFaxServer.CMFaxPrinterEntrySortableCollection* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// CMFaxPrinterEntryCollection, CMFaxPrinterEntrySortableCollection and CMFaxPrinterEntry are
    /// three distinct overloads; because C# matches the exact pointer type, a collection pointer
    /// never resolves to the entry overload.
    /// </summary>
    internal unsafe static SConfigStore.SFaxServer.CMFaxPrinterEntryCollection* Assign(SConfigStore.SFaxServer.CMFaxPrinterEntryCollection* o, SConfigStore.SFaxServer.CMFaxPrinterEntryCollection* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMFaxPrinterEntry* Assign(SConfigStore.SFaxServer.CMFaxPrinterEntry* o, SConfigStore.SFaxServer.CMFaxPrinterEntry* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMFaxChannelEntry* Assign(SConfigStore.SFaxServer.CMFaxChannelEntry* o, SConfigStore.SFaxServer.CMFaxChannelEntry* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// The last overload mirrors the rest: o is cast, Copy runs once, and the same address o is
    /// handed back to the caller.
    /// </summary>
    internal unsafe static SConfigStore.SFaxServer.CMFaxChannelEntryCollection* Assign(SConfigStore.SFaxServer.CMFaxChannelEntryCollection* o, SConfigStore.SFaxServer.CMFaxChannelEntryCollection* r)
    {
        Copy((CMObject*)o, (CMObject*)r);
        return o;
    }
}
