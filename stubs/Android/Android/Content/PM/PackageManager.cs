// Stands in for android.content.pm: the package manager's view of the installed app (version from the manifest, signing certificate) and the manifest enums BridaVo.Droid names.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Android.Runtime;

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        SingleTask = 2,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x0080,
        ScreenSize = 0x0400,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Signatures = 0x40,
    }

    public sealed class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();
        private static readonly object Sync = new object();

        private PackageManager()
        {
        }

        /// <summary>
        /// Only the app itself is installed on the stand-in device; other names throw
        /// NameNotFoundException. Signatures are filled when the flag asks for them.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != HostSettings.PackageName)
                throw new NameNotFoundException(packageName);

            return new PackageInfo(HostSettings.VersionCode,
                flags.HasFlag(PackageInfoFlags.Signatures) ? new[] { new Signature(SigningCertificate()) } : null);
        }

        /// <summary>
        /// The certificate the stand-in app is signed with: a self-signed certificate made on the
        /// first request and kept in the app's data folder, so it stays the same afterwards.
        /// </summary>
        private static byte[] SigningCertificate()
        {
            lock (Sync)
            {
                var path = Path.Combine(HostSettings.DataDirectory, "signing-certificate.der");
                if (File.Exists(path))
                    return File.ReadAllBytes(path);

                using (var rsa = RSA.Create(2048))
                {
                    var request = new CertificateRequest("CN=" + HostSettings.PackageName, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    using (var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(25)))
                    {
                        var der = certificate.RawData;
                        File.WriteAllBytes(path, der);
                        return der;
                    }
                }
            }
        }

        public class NameNotFoundException : Java.Lang.Throwable
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }

    public sealed class PackageInfo : Java.Lang.Object
    {
        internal PackageInfo(int versionCode, Signature[] signatures)
        {
            VersionCode = versionCode;
            Signatures = signatures;
        }

        public int VersionCode { get; }
        public Signature[] Signatures { get; }
    }

    public sealed class Signature : Java.Lang.Object
    {
        private readonly byte[] _bytes;

        internal Signature(byte[] bytes)
        {
            _bytes = bytes;
        }

        public byte[] ToByteArray()
        {
            return (byte[])_bytes.Clone();
        }
    }
}
