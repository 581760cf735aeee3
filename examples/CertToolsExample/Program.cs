using System;
using EVVALOR.Gemini.Common.CertTools;
using EVVALOR.Gemini.Common.CertTools.Bouncy;

namespace CertToolsExample
{
    /// <summary>
    /// Makes a self-signed certificate: CertToolsExample NAME [EMAIL] [ORGANIZATION]
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: CertToolsExample NAME [EMAIL] [ORGANIZATION]");
                return 1;
            }

            var details = new CertificateDetails
            {
                Name = args[0],
                Email = args.Length > 1 ? args[1] : null,
                Organization = args.Length > 2 ? args[2] : null
            };

            ICertificateGenerator generator = new CertificateGenerator();
            var certificate = generator.GenerateSelfSignedCertificate(details);

            Console.WriteLine("Subject:     " + certificate.Subject);
            Console.WriteLine("Issuer:      " + certificate.Issuer);
            Console.WriteLine("Valid:       " + certificate.NotBefore + " - " + certificate.NotAfter);
            Console.WriteLine("Key size:    " + certificate.PublicKey.Key.KeySize);
            Console.WriteLine("Private key: " + certificate.HasPrivateKey);
            Console.WriteLine("Friendly:    " + certificate.FriendlyName);
            return 0;
        }
    }
}
