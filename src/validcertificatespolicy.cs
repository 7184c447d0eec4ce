/*
 * Certificate policy that accepts a server certificate only when the problem code passed in is 0,
 * and rejects all others.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace XPost
{
    public class ValidCertificatesPolicy : ICertificatePolicy
    {
        public ValidCertificatesPolicy()
        {
        }
        public bool CheckValidationResult (ServicePoint sp, X509Certificate cert, WebRequest req, int problem) {
            return problem == 0;
        }
    }
}
