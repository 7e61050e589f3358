// The host's repair for Debian's xsp4 (mono-xsp4 4.2) on Mono 6.8: xsp4.exe references TLS types that Mono 6 removed
// from Mono.Security (used for HTTPS only). This assembly declares them; Main rewrites a copy of xsp4.exe so those
// references point here, drops its strong name, and writes it with this assembly into the folder given.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Mono.Cecil;

namespace Mono.Security.Protocol.Tls
{
    // Values as in the old Mono.Security.
    [Flags]
    public enum SecurityProtocolType { Default = -1073741824, Ssl2 = 12, Ssl3 = 48, Tls = 192 }

    public delegate AsymmetricAlgorithm PrivateKeySelectionCallback(X509Certificate certificate, string targetHost);

    public delegate bool CertificateValidationCallback(X509Certificate certificate, int[] certificateErrors);

    public abstract class SslStreamBase : MemoryStream
    {
        public int CipherStrength { get { return 0; } }
        public int KeyExchangeStrength { get { return 0; } }
    }

    // No TLS on this host: HTTPS start fails here; plain HTTP never gets here.
    public class SslServerStream : SslStreamBase
    {
        public SslServerStream(Stream stream, X509Certificate serverCertificate, bool clientCertificateRequired, bool ownsStream)
        {
            throw new NotSupportedException("xsp4 on Mono 6.8: the old Mono.Security TLS stream is gone; HTTPS is not available.");
        }
        public PrivateKeySelectionCallback PrivateKeyCertSelectionDelegate { get; set; }
        public CertificateValidationCallback ClientCertValidationDelegate { get; set; }
    }
}

namespace Xsp4Fix
{
    static class Program
    {
        const string Xsp4 = "/usr/lib/mono/4.5/xsp4.exe";

        static int Main(string[] args)
        {
            if (args.Length != 1) { Console.Error.WriteLine("usage: mono xsp4fix.exe <outdir>"); return 2; }
            string outDir = Path.GetFullPath(args[0]);
            Directory.CreateDirectory(outDir);

            var self = typeof(Program).Assembly;
            var selfRef = AssemblyNameReference.Parse(self.FullName);
            using (var asm = AssemblyDefinition.ReadAssembly(Xsp4))
            {
                var module = asm.MainModule;
                module.AssemblyReferences.Add(selfRef);
                foreach (var tr in module.GetTypeReferences())
                    if (tr.Namespace == "Mono.Security.Protocol.Tls" && !tr.IsNested)
                        tr.Scope = selfRef;
                asm.Name.PublicKey = new byte[0];
                asm.Name.HasPublicKey = false;
                module.Attributes &= ~ModuleAttributes.StrongNameSigned;
                asm.Write(Path.Combine(outDir, "xsp4.exe.tmp"));
            }
            File.Copy(self.Location, Path.Combine(outDir, "xsp4fix.exe.tmp"), true);
            // Rename over the old files: an xsp4 running from out/ keeps its mapped copies.
            foreach (var name in new[] { "xsp4.exe", "xsp4fix.exe" })
            {
                File.Delete(Path.Combine(outDir, name));
                File.Move(Path.Combine(outDir, name + ".tmp"), Path.Combine(outDir, name));
            }
            Console.WriteLine("xsp4fix: wrote " + Path.Combine(outDir, "xsp4.exe"));
            return 0;
        }
    }
}
