using System;

partial class Module1
{
    /// <summary>
    /// Native entry point that takes a container through its _Container_base12 base. atcg and avuw
    /// use it, and neither frees memory afterward.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged),
     System.Runtime.InteropServices.DllImport("", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "",
        SetLastError = true), System.Security.SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void btrt(std._Container_base12* p0);

    /// <summary>
    /// Native entry point called by atci and avux before they free the container's owned block, so
    /// it must still see valid memory.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged),
     System.Runtime.InteropServices.DllImport("", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "",
        SetLastError = true), System.Security.SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void btru(std._Container_base12* p0);

    /// <summary>
    /// Native delete. Give it only pointers that came from the matching native allocator; the
    /// callers here read that pointer from the container's first field.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged),
     System.Runtime.InteropServices.DllImport("", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "",
        SetLastError = true), System.Security.SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void delete(void* p0);

    /// <summary>
    /// Copy-assignment for CMForwardingParameterList. Both pointers are cast to the shared CMObject
    /// base and btnl does the copy, so this only works while CMObject is the first or only base of
    /// the type. Returns o for chaining.
    /// </summary>
    internal unsafe static SConfigStore.SAdmin.CMForwardingParameterList* aovm(SConfigStore.SAdmin.CMForwardingParameterList* o, SConfigStore.SAdmin.CMForwardingParameterList* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// Copy-assignment through the CMObject base, the same pattern as aovm. Whether o == r is
    /// handled is up to btnl, since nothing is checked here.
    /// </summary>
    internal unsafe static SConfigStore.SAdmin.CMForwardingParameters* aovp(SConfigStore.SAdmin.CMForwardingParameters* o, SConfigStore.SAdmin.CMForwardingParameters* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// Copy-assignment through btnl on the CMObject base. Any data the derived type adds beyond
    /// CMObject is copied only if btnl covers it.
    /// </summary>
    internal unsafe static SConfigStore.SAdmin.CMClientSettingParameters* aovs(SConfigStore.SAdmin.CMClientSettingParameters* o, SConfigStore.SAdmin.CMClientSettingParameters* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// The same CMObject-based copy-assignment, for CMBulkAdminResult.
    /// </summary>
    internal unsafe static SConfigStore.SAdmin.CMBulkAdminResult* aovv(SConfigStore.SAdmin.CMBulkAdminResult* o, SConfigStore.SAdmin.CMBulkAdminResult* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// The same CMObject-based copy-assignment, for CMSingleBulkAdminResult.
    /// </summary>
    internal unsafe static SConfigStore.SAdmin.CMSingleBulkAdminResult* aovy(SConfigStore.SAdmin.CMSingleBulkAdminResult* o, SConfigStore.SAdmin.CMSingleBulkAdminResult* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// The same CMObject-based copy-assignment, for the result list type. Element handling is
    /// whatever btnl does for the base.
    /// </summary>
    internal unsafe static SConfigStore.SAdmin.CMBulkAdminResultList* aowb(SConfigStore.SAdmin.CMBulkAdminResultList* o, SConfigStore.SAdmin.CMBulkAdminResultList* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// The same CMObject-based copy-assignment, for CMTenantPbxInstanceResellerInfo.
    /// </summary>
    internal unsafe static SConfigStore.SAdmin.CMTenantPbxInstanceResellerInfo* aowe(SConfigStore.SAdmin.CMTenantPbxInstanceResellerInfo* o, SConfigStore.SAdmin.CMTenantPbxInstanceResellerInfo* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// Assignment for std.l: o takes the contents of _Right, and assigning an object to itself does
    /// nothing. Returns o so calls can be chained.
    /// </summary>
    internal unsafe static std.l* atbu(std.l* o, std.l* _Right)
    {
        // A self-assignment check. Without it, aojs would first clear o, and atca would then copy
        // from the already-cleared object, losing the contents of both.
        if (o != _Right)
        {
            // Clears o's current contents before the copy so the old elements are released rather
            // than leaked. The arguments true and 0 are passed through to aojs unchanged.
            aojs(o, true, 0ul);
            // Copies from _Right only after o is empty; running it before the clear would discard
            // what was just copied.
            atca(o, _Right);
        }
        return o;
    }
    [System.Security.SecurityCritical,
     System.Diagnostics.DebuggerStepThrough]
    internal unsafe static q* atbv(q* o, object t)
    {
        // The first eight bytes of the native object hold a GCHandle stored as a 64-bit integer.
        // The read assumes a 64-bit layout and a handle that was allocated and not yet freed; a
        // zero or freed value makes the cast or the Target write fail.
        IntPtr intPtr = new IntPtr(*(long*)(o));
        System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
        // This swaps the managed object the handle refers to; the handle itself and the native
        // memory that holds it stay unchanged. Native code that kept this q* sees the new target
        // on its next lookup.
        gCHandle.Target = t;
        // Returns the same q* so calls can be chained like a C++ assignment operator.
        return o;
    }
    /// <summary>
    /// Intentionally empty: releasing std.da needs no action here. Keep it so callers can treat
    /// every type the same way.
    /// </summary>
    internal unsafe static void atby(std.da* o)
    {
    }
    /// <summary>
    /// Intentionally empty, the same as atby; std.db owns nothing that has to be released here.
    /// </summary>
    internal unsafe static void atbz(std.db* o)
    {
    }
    /// <summary>
    /// Release step for std.de, passing it on as its _Container_base12 base.
    /// </summary>
    internal unsafe static void atcg(std.de* o)
    {
        // Only the base-container call is made for std.de; unlike atci, no owned block is freed
        // and no field is reset.
        btrt((std._Container_base12*)o);
    }
    /// <summary>
    /// Releases an std.dc container in three steps, in this order: the btru call, then the free,
    /// then the reset to zero. The object itself is not freed here, only the block it owns.
    /// </summary>
    internal unsafe static void atci(std.dc* o)
    {
        // btru must run while the pointer in the first field is still valid. Deleting first would
        // leave btru working on freed memory.
        btru((std._Container_base12*)o);
        // Frees the block that the container's first 64-bit field points to. This assumes that
        // field holds a heap pointer owned by this container and that no copy of it is freed
        // elsewhere.
        delete((void*)(*(long*)(o)));
        *(long*)(o) = 0L;
    }
    /// <summary>
    /// Change-management types from here on follow one pattern: assignment casts both sides to
    /// CMObject, calls btnl, and returns the target. A new subscription or event-args type needs
    /// the same three steps.
    /// </summary>
    internal unsafe static SConfigStore.SChangeManagement.CMDataCacheSubscription* atcm(SConfigStore.SChangeManagement.CMDataCacheSubscription* o, SConfigStore.SChangeManagement.CMDataCacheSubscription* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// The same CMObject copy-assignment, for CMPortLEDSubscription.
    /// </summary>
    internal unsafe static SConfigStore.SChangeManagement.CMPortLEDSubscription* atcp(SConfigStore.SChangeManagement.CMPortLEDSubscription* o, SConfigStore.SChangeManagement.CMPortLEDSubscription* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// Event-args types are copied in the same way as subscriptions, through the CMObject base.
    /// </summary>
    internal unsafe static SConfigStore.SChangeManagement.CMActivatePortLedEventArgs* atcs(SConfigStore.SChangeManagement.CMActivatePortLedEventArgs* o, SConfigStore.SChangeManagement.CMActivatePortLedEventArgs* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMForwardingSubscription* atcv(SConfigStore.SChangeManagement.CMForwardingSubscription* o, SConfigStore.SChangeManagement.CMForwardingSubscription* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMForwardingEventArgs* atcy(SConfigStore.SChangeManagement.CMForwardingEventArgs* o, SConfigStore.SChangeManagement.CMForwardingEventArgs* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMUserAndInternalsSubscription* atdb(SConfigStore.SChangeManagement.CMUserAndInternalsSubscription* o, SConfigStore.SChangeManagement.CMUserAndInternalsSubscription* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMUserAndInternalsEventArgs* atde(SConfigStore.SChangeManagement.CMUserAndInternalsEventArgs* o, SConfigStore.SChangeManagement.CMUserAndInternalsEventArgs* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMGlobalConfigSubscription* atdh(SConfigStore.SChangeManagement.CMGlobalConfigSubscription* o, SConfigStore.SChangeManagement.CMGlobalConfigSubscription* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMGlobalConfigEventArgs* atdk(SConfigStore.SChangeManagement.CMGlobalConfigEventArgs* o, SConfigStore.SChangeManagement.CMGlobalConfigEventArgs* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMUserCertificateSubscription* atdn(SConfigStore.SChangeManagement.CMUserCertificateSubscription* o, SConfigStore.SChangeManagement.CMUserCertificateSubscription* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMUserCertificateEventArgs* atdq(SConfigStore.SChangeManagement.CMUserCertificateEventArgs* o, SConfigStore.SChangeManagement.CMUserCertificateEventArgs* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMGlobalMediaConfigSubscription* atdt(SConfigStore.SChangeManagement.CMGlobalMediaConfigSubscription* o, SConfigStore.SChangeManagement.CMGlobalMediaConfigSubscription* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMGlobalMediaConfigEventArgs* atdw(SConfigStore.SChangeManagement.CMGlobalMediaConfigEventArgs* o, SConfigStore.SChangeManagement.CMGlobalMediaConfigEventArgs* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMGlobalRecordingConfigSubscription* atdz(SConfigStore.SChangeManagement.CMGlobalRecordingConfigSubscription* o, SConfigStore.SChangeManagement.CMGlobalRecordingConfigSubscription* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMGlobalRecordingConfigEventArgs* atec(SConfigStore.SChangeManagement.CMGlobalRecordingConfigEventArgs* o, SConfigStore.SChangeManagement.CMGlobalRecordingConfigEventArgs* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMPortHostEnabledSubscription* atef(SConfigStore.SChangeManagement.CMPortHostEnabledSubscription* o, SConfigStore.SChangeManagement.CMPortHostEnabledSubscription* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMPortHostEnabledEventArgs* atei(SConfigStore.SChangeManagement.CMPortHostEnabledEventArgs* o, SConfigStore.SChangeManagement.CMPortHostEnabledEventArgs* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMPortSubscription* atel(SConfigStore.SChangeManagement.CMPortSubscription* o, SConfigStore.SChangeManagement.CMPortSubscription* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMPortEventArgs* ateo(SConfigStore.SChangeManagement.CMPortEventArgs* o, SConfigStore.SChangeManagement.CMPortEventArgs* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMUserMediaSubscription* ater(SConfigStore.SChangeManagement.CMUserMediaSubscription* o, SConfigStore.SChangeManagement.CMUserMediaSubscription* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMUserMediaEventArgs* ateu(SConfigStore.SChangeManagement.CMUserMediaEventArgs* o, SConfigStore.SChangeManagement.CMUserMediaEventArgs* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMUserRemoteInquirySubscription* atex(SConfigStore.SChangeManagement.CMUserRemoteInquirySubscription* o, SConfigStore.SChangeManagement.CMUserRemoteInquirySubscription* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMUserRemoteInquiryEventArgs* atfa(SConfigStore.SChangeManagement.CMUserRemoteInquiryEventArgs* o, SConfigStore.SChangeManagement.CMUserRemoteInquiryEventArgs* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMVoicemailCounterSubscription* atfd(SConfigStore.SChangeManagement.CMVoicemailCounterSubscription* o, SConfigStore.SChangeManagement.CMVoicemailCounterSubscription* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMVoicemailCounterEventArgs* atfg(SConfigStore.SChangeManagement.CMVoicemailCounterEventArgs* o, SConfigStore.SChangeManagement.CMVoicemailCounterEventArgs* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMInternalNumberSubscription* atfj(SConfigStore.SChangeManagement.CMInternalNumberSubscription* o, SConfigStore.SChangeManagement.CMInternalNumberSubscription* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMInternalNumberEventArgs* atfm(SConfigStore.SChangeManagement.CMInternalNumberEventArgs* o, SConfigStore.SChangeManagement.CMInternalNumberEventArgs* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMUserStaticSubscription* atfp(SConfigStore.SChangeManagement.CMUserStaticSubscription* o, SConfigStore.SChangeManagement.CMUserStaticSubscription* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMUserStaticEventArgs* atfs(SConfigStore.SChangeManagement.CMUserStaticEventArgs* o, SConfigStore.SChangeManagement.CMUserStaticEventArgs* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMMembershipSubscription* atfv(SConfigStore.SChangeManagement.CMMembershipSubscription* o, SConfigStore.SChangeManagement.CMMembershipSubscription* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMMembershipEventArgs* atfy(SConfigStore.SChangeManagement.CMMembershipEventArgs* o, SConfigStore.SChangeManagement.CMMembershipEventArgs* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMSignalRelationSubscription* atgb(SConfigStore.SChangeManagement.CMSignalRelationSubscription* o, SConfigStore.SChangeManagement.CMSignalRelationSubscription* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMSignalRelationEventArgs* atge(SConfigStore.SChangeManagement.CMSignalRelationEventArgs* o, SConfigStore.SChangeManagement.CMSignalRelationEventArgs* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMSubstituteNumberSubscription* atgh(SConfigStore.SChangeManagement.CMSubstituteNumberSubscription* o, SConfigStore.SChangeManagement.CMSubstituteNumberSubscription* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMSubstituteNumberEventArgs* atgk(SConfigStore.SChangeManagement.CMSubstituteNumberEventArgs* o, SConfigStore.SChangeManagement.CMSubstituteNumberEventArgs* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMPhoneControllerSubscription* atgn(SConfigStore.SChangeManagement.CMPhoneControllerSubscription* o, SConfigStore.SChangeManagement.CMPhoneControllerSubscription* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMNumberProfileSubscription* atgq(SConfigStore.SChangeManagement.CMNumberProfileSubscription* o, SConfigStore.SChangeManagement.CMNumberProfileSubscription* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMProviderProfileSubscription* atgt(SConfigStore.SChangeManagement.CMProviderProfileSubscription* o, SConfigStore.SChangeManagement.CMProviderProfileSubscription* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMGenericSubscription* atgw(SConfigStore.SChangeManagement.CMGenericSubscription* o, SConfigStore.SChangeManagement.CMGenericSubscription* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMGenericCallEventArgs* atgz(SConfigStore.SChangeManagement.CMGenericCallEventArgs* o, SConfigStore.SChangeManagement.CMGenericCallEventArgs* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMGlobalFtpConfigSubscription* athc(SConfigStore.SChangeManagement.CMGlobalFtpConfigSubscription* o, SConfigStore.SChangeManagement.CMGlobalFtpConfigSubscription* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMGlobalFtpConfigEventArgs* athf(SConfigStore.SChangeManagement.CMGlobalFtpConfigEventArgs* o, SConfigStore.SChangeManagement.CMGlobalFtpConfigEventArgs* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMCtiSubscription* athi(SConfigStore.SChangeManagement.CMCtiSubscription* o, SConfigStore.SChangeManagement.CMCtiSubscription* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMCtiEventArgs* athl(SConfigStore.SChangeManagement.CMCtiEventArgs* o, SConfigStore.SChangeManagement.CMCtiEventArgs* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMOfficeUCSubscription* atho(SConfigStore.SChangeManagement.CMOfficeUCSubscription* o, SConfigStore.SChangeManagement.CMOfficeUCSubscription* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMOfficeUCEventArgs* athr(SConfigStore.SChangeManagement.CMOfficeUCEventArgs* o, SConfigStore.SChangeManagement.CMOfficeUCEventArgs* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMUserSipCredentialsSubscription* athu(SConfigStore.SChangeManagement.CMUserSipCredentialsSubscription* o, SConfigStore.SChangeManagement.CMUserSipCredentialsSubscription* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMUserSipCredentialsEventArgs* athx(SConfigStore.SChangeManagement.CMUserSipCredentialsEventArgs* o, SConfigStore.SChangeManagement.CMUserSipCredentialsEventArgs* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// The CMT* configuration types also use the CMObject copy, so they must derive from CMObject
    /// with it placed at the start of the object.
    /// </summary>
    internal unsafe static SConfigStore.SChangeManagement.CMTForwardingConfig* atia(SConfigStore.SChangeManagement.CMTForwardingConfig* o, SConfigStore.SChangeManagement.CMTForwardingConfig* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMTGlobalConfig* atid(SConfigStore.SChangeManagement.CMTGlobalConfig* o, SConfigStore.SChangeManagement.CMTGlobalConfig* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMTGlobalMediaConfig* atig(SConfigStore.SChangeManagement.CMTGlobalMediaConfig* o, SConfigStore.SChangeManagement.CMTGlobalMediaConfig* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMTRecordingConfig* atij(SConfigStore.SChangeManagement.CMTRecordingConfig* o, SConfigStore.SChangeManagement.CMTRecordingConfig* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMTPortHostEnabled* atim(SConfigStore.SChangeManagement.CMTPortHostEnabled* o, SConfigStore.SChangeManagement.CMTPortHostEnabled* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMTUserMediaConfig* atip(SConfigStore.SChangeManagement.CMTUserMediaConfig* o, SConfigStore.SChangeManagement.CMTUserMediaConfig* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMTRemoteInquiry* atis(SConfigStore.SChangeManagement.CMTRemoteInquiry* o, SConfigStore.SChangeManagement.CMTRemoteInquiry* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMTVoicemailCounter* ativ(SConfigStore.SChangeManagement.CMTVoicemailCounter* o, SConfigStore.SChangeManagement.CMTVoicemailCounter* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMTUserStatic* atiy(SConfigStore.SChangeManagement.CMTUserStatic* o, SConfigStore.SChangeManagement.CMTUserStatic* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMTInternalNumber* atjb(SConfigStore.SChangeManagement.CMTInternalNumber* o, SConfigStore.SChangeManagement.CMTInternalNumber* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMTMembership* atje(SConfigStore.SChangeManagement.CMTMembership* o, SConfigStore.SChangeManagement.CMTMembership* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMTSignalRelation* atjh(SConfigStore.SChangeManagement.CMTSignalRelation* o, SConfigStore.SChangeManagement.CMTSignalRelation* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMTSubstitutedNumber* atjk(SConfigStore.SChangeManagement.CMTSubstitutedNumber* o, SConfigStore.SChangeManagement.CMTSubstitutedNumber* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMTGlobalFirmware* atjn(SConfigStore.SChangeManagement.CMTGlobalFirmware* o, SConfigStore.SChangeManagement.CMTGlobalFirmware* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SChangeManagement.CMTCtiSetting* atjq(SConfigStore.SChangeManagement.CMTCtiSetting* o, SConfigStore.SChangeManagement.CMTCtiSetting* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// The same as atcg, for std.ej: only the base-container call, with no free.
    /// </summary>
    internal unsafe static void avuw(std.ej* o)
    {
        btrt((std._Container_base12*)o);
    }
    /// <summary>
    /// The same release sequence as atci, for std.ei. btru runs first, then the owned block is
    /// freed, then the field is zeroed so a second call cannot free it again.
    /// </summary>
    internal unsafe static void avux(std.ei* o)
    {
        btru((std._Container_base12*)o);
        delete((void*)(*(long*)(o)));
        *(long*)(o) = 0L;
    }
    /// <summary>
    /// Phonebook types use the same CMObject-based copy-assignment. The target is overwritten and
    /// returned.
    /// </summary>
    internal unsafe static SConfigStore.SEditablePhonebook.CMEditablePhonebookEntry* avuz(SConfigStore.SEditablePhonebook.CMEditablePhonebookEntry* o, SConfigStore.SEditablePhonebook.CMEditablePhonebookEntry* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// For collections, the copy is a single btnl call on the base; no per-element loop runs here.
    /// </summary>
    internal unsafe static SConfigStore.SEditablePhonebook.CMEditablePhonebookPrimaryCollection* avvc(SConfigStore.SEditablePhonebook.CMEditablePhonebookPrimaryCollection* o, SConfigStore.SEditablePhonebook.CMEditablePhonebookPrimaryCollection* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SEditablePhonebook.CMEditablePhonebookEnum* avvf(SConfigStore.SEditablePhonebook.CMEditablePhonebookEnum* o, SConfigStore.SEditablePhonebook.CMEditablePhonebookEnum* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SEditablePhonebook.CMEditablePhonebookEntrySortableCollection* avvi(SConfigStore.SEditablePhonebook.CMEditablePhonebookEntrySortableCollection* o, SConfigStore.SEditablePhonebook.CMEditablePhonebookEntrySortableCollection* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// Fax server facades and entries use the same CMObject-based copy-assignment as the types
    /// above.
    /// </summary>
    internal unsafe static SConfigStore.SFaxServer.CMFaxServerFacade* awlx(SConfigStore.SFaxServer.CMFaxServerFacade* o, SConfigStore.SFaxServer.CMFaxServerFacade* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMFaxAdminFacade* awma(SConfigStore.SFaxServer.CMFaxAdminFacade* o, SConfigStore.SFaxServer.CMFaxAdminFacade* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMFaxClientFacade* awmd(SConfigStore.SFaxServer.CMFaxClientFacade* o, SConfigStore.SFaxServer.CMFaxClientFacade* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMFaxPrinterGatewayFacade* awmg(SConfigStore.SFaxServer.CMFaxPrinterGatewayFacade* o, SConfigStore.SFaxServer.CMFaxPrinterGatewayFacade* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMFaxServerInfo* awmj(SConfigStore.SFaxServer.CMFaxServerInfo* o, SConfigStore.SFaxServer.CMFaxServerInfo* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMFaxServerCallbackSubscription* awmm(SConfigStore.SFaxServer.CMFaxServerCallbackSubscription* o, SConfigStore.SFaxServer.CMFaxServerCallbackSubscription* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMControlFaxChannelCallbackEventArgs* awmp(SConfigStore.SFaxServer.CMControlFaxChannelCallbackEventArgs* o, SConfigStore.SFaxServer.CMControlFaxChannelCallbackEventArgs* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMControlFaxJobCallbackEventArgs* awms(SConfigStore.SFaxServer.CMControlFaxJobCallbackEventArgs* o, SConfigStore.SFaxServer.CMControlFaxJobCallbackEventArgs* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMFaxServerConfigCallbackEventArgs* awmv(SConfigStore.SFaxServer.CMFaxServerConfigCallbackEventArgs* o, SConfigStore.SFaxServer.CMFaxServerConfigCallbackEventArgs* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMFaxJobStatusEntry* awmy(SConfigStore.SFaxServer.CMFaxJobStatusEntry* o, SConfigStore.SFaxServer.CMFaxJobStatusEntry* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// A sortable collection is copied through its CMObject base like every other type here, with
    /// no separate handling of ordering.
    /// </summary>
    internal unsafe static SConfigStore.SFaxServer.CMFaxJobStatusEntrySortableCollection* awnb(SConfigStore.SFaxServer.CMFaxJobStatusEntrySortableCollection* o, SConfigStore.SFaxServer.CMFaxJobStatusEntrySortableCollection* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMFaxJobStatusPrimaryCollection* awne(SConfigStore.SFaxServer.CMFaxJobStatusPrimaryCollection* o, SConfigStore.SFaxServer.CMFaxJobStatusPrimaryCollection* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMFaxServerConfigPrimaryCollection* awnh(SConfigStore.SFaxServer.CMFaxServerConfigPrimaryCollection* o, SConfigStore.SFaxServer.CMFaxServerConfigPrimaryCollection* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMFaxServerConfigEntrySortableCollection* awnk(SConfigStore.SFaxServer.CMFaxServerConfigEntrySortableCollection* o, SConfigStore.SFaxServer.CMFaxServerConfigEntrySortableCollection* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMFaxServerConfigEntry* awnn(SConfigStore.SFaxServer.CMFaxServerConfigEntry* o, SConfigStore.SFaxServer.CMFaxServerConfigEntry* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMFaxPrinterEntrySortableCollection* awnq(SConfigStore.SFaxServer.CMFaxPrinterEntrySortableCollection* o, SConfigStore.SFaxServer.CMFaxPrinterEntrySortableCollection* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMFaxPrinterEntryCollection* awnt(SConfigStore.SFaxServer.CMFaxPrinterEntryCollection* o, SConfigStore.SFaxServer.CMFaxPrinterEntryCollection* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMFaxPrinterEntry* awnw(SConfigStore.SFaxServer.CMFaxPrinterEntry* o, SConfigStore.SFaxServer.CMFaxPrinterEntry* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    internal unsafe static SConfigStore.SFaxServer.CMFaxChannelEntry* awnz(SConfigStore.SFaxServer.CMFaxChannelEntry* o, SConfigStore.SFaxServer.CMFaxChannelEntry* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
    /// <summary>
    /// The same CMObject copy-assignment, for CMFaxChannelEntryCollection. It returns o so the call
    /// can be chained.
    /// </summary>
    internal unsafe static SConfigStore.SFaxServer.CMFaxChannelEntryCollection* awoc(SConfigStore.SFaxServer.CMFaxChannelEntryCollection* o, SConfigStore.SFaxServer.CMFaxChannelEntryCollection* r)
    {
        btnl((CMObject*)o, (CMObject*)r);
        return o;
    }
}
