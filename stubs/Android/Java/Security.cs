// Stands in for java.security.MessageDigest and java.security.cert (CertificateFactory, Certificate), backed by .NET cryptography.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Java.Security
{
    public sealed class MessageDigest : Java.Lang.Object
    {
        private readonly Func<byte[], byte[]> _digest;

        private MessageDigest(Func<byte[], byte[]> digest)
        {
            _digest = digest;
        }

        /// <summary>
        /// Algorithm names as Java spells them ("SHA1", "SHA-1", "SHA-256", "MD5").
        /// </summary>
        public static MessageDigest GetInstance(string algorithm)
        {
            // Only these four digests exist here, and any other name throws, SHA-384 among them,
            // which Java provides.
            switch (algorithm.Replace("-", "").ToUpperInvariant())
            {
                case "SHA1": return new MessageDigest(SHA1.HashData);
                case "SHA256": return new MessageDigest(SHA256.HashData);
                case "SHA512": return new MessageDigest(SHA512.HashData);
                case "MD5": return new MessageDigest(MD5.HashData);
                default: throw new NoSuchAlgorithmException(algorithm + " MessageDigest not available");
            }
        }

        public byte[] Digest(byte[] input)
        {
            return _digest(input);
        }
    }

    public class NoSuchAlgorithmException : Java.Lang.Throwable
    {
        public NoSuchAlgorithmException(string message) : base(message)
        {
        }
    }
}

namespace Java.Security.Cert
{
    public sealed class CertificateFactory : Java.Lang.Object
    {
        private CertificateFactory()
        {
        }

        public static CertificateFactory GetInstance(string type)
        {
            if (!string.Equals(type.Replace(".", ""), "X509", StringComparison.OrdinalIgnoreCase))
                throw new CertificateException(type + " not found");
            return new CertificateFactory();
        }

        public Certificate GenerateCertificate(Stream inStream)
        {
            // The whole stream is read into one certificate here, while Java reads just the first
            // certificate and leaves the rest in the stream.
            using (var buffer = new MemoryStream())
            {
                inStream.CopyTo(buffer);
                try
                {
                    return new Certificate(X509CertificateLoader.LoadCertificate(buffer.ToArray()));
                }
                catch (CryptographicException e)
                {
                    throw new CertificateException(e.Message);
                }
            }
        }
    }

    public class Certificate : Java.Lang.Object
    {
        private readonly X509Certificate2 _certificate;

        internal Certificate(X509Certificate2 certificate)
        {
            _certificate = certificate;
        }

        /// <summary>
        /// The DER encoding of the whole certificate.
        /// </summary>
        public byte[] GetEncoded()
        {
            return _certificate.RawData;
        }
    }

    public class CertificateException : Java.Lang.Throwable
    {
        public CertificateException(string message) : base(message)
        {
        }
    }
}
