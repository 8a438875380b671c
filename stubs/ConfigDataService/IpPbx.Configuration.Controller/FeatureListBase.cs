// Stand-in for the CDS list of user features: the features the stand-in knows (by ID and name)
// and those no longer used.
using System;
using System.Collections.Generic;

namespace IpPbx.Configuration.Controller
{
    public static class FeatureListBase
    {
        public static readonly Dictionary<Guid, string> AllFeatureIDs = new Dictionary<Guid, string>
        {
            { new Guid("5d0c1f42-6a3e-4b8e-9a51-2f3c1e7a9b01"), "Voicemail" },
            { new Guid("5d0c1f42-6a3e-4b8e-9a51-2f3c1e7a9b02"), "CallForwarding" },
            { new Guid("5d0c1f42-6a3e-4b8e-9a51-2f3c1e7a9b03"), "Conference" },
            { new Guid("5d0c1f42-6a3e-4b8e-9a51-2f3c1e7a9b04"), "CallRecording" }
        };

        public static readonly List<Guid> ObsoleteUserFeatureIDs = new List<Guid>
        {
            new Guid("5d0c1f42-6a3e-4b8e-9a51-2f3c1e7a9b00")
        };
    }
}
