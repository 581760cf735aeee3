/*
 * Holds the values for a new certificate and builds its subject distinguished name from the common
 * name, plus the email and organization when they are set.
 */
using System.Security;

namespace EVVALOR.Gemini.Common.CertTools
{
    public class CertificateDetails
    {
        #region Properties

        public SecureString Password { get; set; }

        public string Name { get; set; }

        public string FriendlyName { get; set; }

        public string IssuerName { get; set; }

        public string Email { get; set; }

        public string Organization { get; set; }


        public string FormattedSubject
        {
            get
            {
                // Email and organization are appended only when non-empty, so Name "svc", no email
                // and Organization "Org1" yields "CN=svc,O=Org1"; a null Name still gives "CN=".
                string subject = "CN=" + Name;
                if (!string.IsNullOrEmpty(Email))
                {
                    subject += ",E=" + Email;
                }

                if (!string.IsNullOrEmpty(Organization))
                {
                    subject += ",O=" + Organization;
                }

                return subject;
            }
        }

        #endregion
    }
}
