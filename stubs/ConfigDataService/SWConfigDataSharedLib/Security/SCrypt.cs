// Stand-in for the CDS shared library's symmetric encryption of stored secrets: DES with a key
// derived from a passphrase (the stand-in's own default, or the one given).
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SWConfigDataSharedLib.Security
{
    public class SCrypt
    {
        private static readonly byte[] Salt = Encoding.ASCII.GetBytes("ConfigDataService.StandIn");
        private readonly string passphrase;

        public SCrypt() : this("ConfigDataService.StandIn.SCrypt")
        {
        }

        public SCrypt(string passphrase)
        {
            this.passphrase = passphrase;
        }

        public byte[] EncryptDES(string text)
        {
            using (var des = this.CreateDes())
            using (var output = new MemoryStream())
            {
                using (var stream = new CryptoStream(output, des.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
                    stream.Write(bytes, 0, bytes.Length);
                }
                return output.ToArray();
            }
        }

        public string DecryptDES(byte[] data)
        {
            using (var des = this.CreateDes())
            using (var stream = new CryptoStream(new MemoryStream(data), des.CreateDecryptor(), CryptoStreamMode.Read))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private DES CreateDes()
        {
            var derived = new Rfc2898DeriveBytes(this.passphrase, Salt, 1000);
            var des = DES.Create();
            des.Key = derived.GetBytes(8);
            des.IV = derived.GetBytes(8);
            return des;
        }
    }
}
