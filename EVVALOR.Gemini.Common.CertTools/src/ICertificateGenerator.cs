/*
 * Declares the contract for creating a self-signed X.509 certificate from a CertificateDetails,
 * with an optional key strength.
 */
using System.Security.Cryptography.X509Certificates;

namespace EVVALOR.Gemini.Common.CertTools
{
    public interface ICertificateGenerator
    {
        X509Certificate2 GenerateSelfSignedCertificate(
            CertificateDetails certificateDetails, int keyStrength = 0);
    }
}
