// Stand-in for the CDS client library's device provisioning (DCF) service facade: vendor packages
// kept in the stand-in's store under "VendorPackages", imported from package files in "Files".
using System;
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;
using ConfigDataService.StandIn;
using IpPbx.Configuration.Model.Entities;
using SWConfigDataSharedLib.Exceptions;

namespace SWConfigDataClientLib.Proxies.DCF
{
    public class DcfFacade
    {
        /// <summary>
        /// Reads the package's content.xml from the uploaded zip file and adds the package, inactive
        /// (replacing one of the same ID and version).
        /// </summary>
        public void ImportVendorPackageFile(Guid fileId)
        {
            var file = StoreList.Read<IpPbxFile>(IpPbxFile.StoreKey).Find(x => x.FileID == fileId);
            if (file?.Data == null)
            {
                throw new SBaseException("Vendor package file " + fileId + " not found");
            }
            XElement content;
            using (var zip = new ZipArchive(new MemoryStream(file.Data), ZipArchiveMode.Read))
            {
                var entry = zip.GetEntry("content.xml");
                if (entry == null)
                {
                    throw new SBaseException("Vendor package file " + file.Name + " holds no content.xml");
                }
                using (var stream = entry.Open())
                {
                    content = XElement.Load(stream);
                }
            }
            var package = new VendorPackage
            {
                PackageId = (string)content.Attribute("PackageId"),
                Version = (string)content.Attribute("Version"),
                VendorName = (string)content.Element("VendorName"),
                State = VendorPackageState.Inactive,
                FileID = fileId
            };
            StoreList.Update<VendorPackage>(VendorPackage.StoreKey, packages =>
            {
                packages.RemoveAll(x => x.PackageId == package.PackageId && x.Version == package.Version);
                packages.Add(package);
            });
        }

        /// <summary>
        /// Activates (deactivating the package's other versions) or deactivates the package.
        /// </summary>
        public void ActivateVendorPackage(string packageId, string version, bool activate)
        {
            StoreList.Update<VendorPackage>(VendorPackage.StoreKey, packages =>
            {
                var package = Find(packages, packageId, version);
                if (activate)
                {
                    packages.FindAll(x => x.PackageId == packageId && x.State == VendorPackageState.Active).ForEach(x => x.State = VendorPackageState.Inactive);
                }
                package.State = activate ? VendorPackageState.Active : VendorPackageState.Inactive;
            });
        }

        public void DeleteVendorPackage(string packageId, string version)
        {
            StoreList.Update<VendorPackage>(VendorPackage.StoreKey, packages => Find(packages, packageId, version).State = VendorPackageState.Deleted);
        }

        private static VendorPackage Find(System.Collections.Generic.List<VendorPackage> packages, string packageId, string version)
        {
            return packages.Find(x => x.PackageId == packageId && x.Version == version && x.State != VendorPackageState.Deleted)
                ?? throw new SBaseException("Vendor package " + packageId + " " + version + " not found");
        }
    }
}
