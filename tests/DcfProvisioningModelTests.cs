/*
 * Checks the provisioning model types in isolation. A Content manifest is written to a temp file
 * and read back field by field. MAC addresses are normalised and validated. A tar archive is built
 * from a folder and unpacked in memory. Multicast filters that differ only in case count as one
 * key, and a SIP user-agent pattern pulls out vendor and product. Each test builds its own inputs,
 * so none depends on another's state.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Tar;
using IpPbx.DCF.Provisioning.Model;
using IpPbx.DCF.Provisioning.Model.DataAnnotations;
using Xunit;

namespace Tests
{
    public class DcfProvisioningModelTests
    {
        [Fact]
        public void ContentWrittenToFileReadsBackTheSame()
        {
            var file = Path.GetTempFileName();
            var content = new Content
            {
                PackageId = "pkg-1", Version = "1.2", VendorName = "Acme",
                Templates = new List<string> { "a.xml", "b.xml" }, Images = new List<string> { "logo.png" }
            };
            // GetTempFileName leaves an empty file in place, so the round trip relies on
            // SerializeToFile writing over it.
            content.SerializeToFile(file);
            var read = Content.DeserializeFromFile(file);
            Assert.Equal("pkg-1", read.PackageId);
            Assert.Equal("1.2", read.Version);
            Assert.Equal("Acme", read.VendorName);
            // Assert.Equal compares the lists element by element, so the order of Templates must
            // survive the round trip as well as the values.
            Assert.Equal(new[] { "a.xml", "b.xml" }, read.Templates);
            Assert.Equal(new[] { "logo.png" }, read.Images);
            File.Delete(file);
        }

        [Fact]
        public void MacAddressIsNormalisedAndValidated()
        {
            // Hyphens become colons and the letter case is kept, so '00-04-13-aa-bb-cc' yields
            // '00:04:13:aa:bb:cc'. Two octets are too few, and parsing fails.
            Assert.True(MacAddress.TryParseFromHexString("00-04-13-aa-bb-cc", out var mac));
            Assert.Equal("00:04:13:aa:bb:cc", mac);
            Assert.False(MacAddress.TryParseFromHexString("00-04", out mac));
            // Validate accepts only the colon form with a real type. Hyphens throw
            // ValidationException, and so does MacAddressType.None, even with a well-formed
            // address.
            new MacAddress { Address = "00:04:13:AA:BB:CC", Type = MacAddressType.OldVelvodexConnect100 }.Validate();
            Assert.Throws<ValidationException>(() => new MacAddress { Address = "00-04-13-AA-BB-CC", Type = MacAddressType.OldVelvodexConnect100 }.Validate());
            Assert.Throws<ValidationException>(() => new MacAddress { Address = "00:04:13:AA:BB:CC", Type = MacAddressType.None }.Validate());
        }

        [Fact]
        public void TarArchiveHoldsEveryFileOfTheFolder()
        {
            // A random folder name under the temp path keeps runs apart. The nested 'sub' folder
            // checks that entries keep their path relative to the folder.
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllText(Path.Combine(dir, "one.txt"), "first");
            File.WriteAllText(Path.Combine(dir, "sub", "two.txt"), "second");
            var entries = new Dictionary<string, string>();
            using (var tar = new TarInputStream(new MemoryStream(TarFile.CreateTarArchive(dir)), Encoding.UTF8))
            {
                TarEntry entry;
                while ((entry = tar.GetNextEntry()) != null)
                {
                    var data = new MemoryStream();
                    tar.CopyEntryContents(data);
                    // Entries are keyed by their stored name. The asserts expect those names
                    // relative to the folder, with forward slashes, as in 'sub/two.txt'.
                    entries[entry.Name] = Encoding.UTF8.GetString(data.ToArray());
                }
            }
            Directory.Delete(dir, true);
            // Exactly two keys means only files were stored: a folder written as an entry of its
            // own would add a key.
            Assert.Equal(2, entries.Count);
            Assert.Equal("first", entries["one.txt"]);
            Assert.Equal("second", entries["sub/two.txt"]);
        }

        [Fact]
        public void MultiCastFiltersDifferingInCaseAreOneKey()
        {
            // The set drops the second filter only if both Equals and GetHashCode ignore the case
            // of Vendor and Model.
            var filters = new HashSet<MultiCastFilter> { new MultiCastFilter { Vendor = "Snom", Model = "D785" }, new MultiCastFilter { Vendor = "SNOM", Model = "d785" } };
            Assert.Single(filters);
        }

        [Fact]
        public void SipUserAgentExpressionChecksTheVendor()
        {
            // Group 1 is the vendor and group 2 the product, so 'acme-Phone42/1.0' gives vendor
            // 'acme' and device type 'Phone42'. The vendor matches 'ACME' despite the different
            // case.
            var expression = new SipUserAgentRegExpression { RegularExpression = @"^(\w+)-(\w+)/([\d.]+)", VendorPosition = 1, ProductNamePosition = 2 };
            Assert.True(expression.TryParseSipUserAgentStringAndCheckVendor("acme-Phone42/1.0", "ACME", out var copy, out var deviceTypeId));
            Assert.Equal("Phone42", deviceTypeId);
            Assert.Equal(expression.RegularExpression, copy.RegularExpression);
            // When the vendor does not match, the method returns false and sets the out copy to
            // null, so the return value must be checked before the copy is used.
            Assert.False(expression.TryParseSipUserAgentStringAndCheckVendor("other-Phone42/1.0", "ACME", out copy, out deviceTypeId));
            Assert.Null(copy);
        }
    }
}
