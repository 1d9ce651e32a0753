/*
 * Checks two update safety rules with xUnit theories. One test damages the configured base64
 * public key, either by cutting it to 90 bytes or by flipping one byte of a 91-byte copy, and
 * expects the ECDSA key import to throw InvalidOperationException. The other builds a
 * ServerCertificateService pinned to one embedded DER certificate and checks which pairs of server
 * certificate and SSL policy errors its validation callback accepts.
 */
using AutoUpdateService.Utilities;
using LanteLorLibrary.Configuration;
using LanteLorLibrary.Utilities.Services.Certificates;
using System;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace LanteLor.Tests.Update
{
    public class UpdateRulesTests
    {
        [Theory]
        [InlineData(90, -1)]
        [InlineData(91, 20)]
        public void RefusesAPublicKeyOfTheWrongLengthOrPrefix(int length, int alteredByte)
        {
            // Appending one zero byte before Take lets a length one past the key's own size yield
            // the whole key plus that trailing byte, while a smaller length yields a truncated
            // prefix.
            var key = Convert.FromBase64String(Constants.AutoUpdater.DsaPublicKey).Concat(new byte[1]).Take(length).ToArray();
            if (alteredByte >= 0)
            {
                // XOR with 0xff inverts all eight bits, so byte 20 differs from what it held
                // whatever its value; an index of -1 leaves every byte unchanged.
                key[alteredByte] ^= 0xff;
            }

            Assert.Throws<InvalidOperationException>(() => DsaSignatureUtilities.ImportEcdsaPemKey(Convert.ToBase64String(key)));
        }

        // Made with openssl: two self-signed CAs and a certificate for "localhost" issued by the first.
        private const string PinnedCa = "MIICIDCCAYmgAwIBAgIUB8nx8JtUaRNWagfJpiXIG0Mp9JQwDQYJKoZIhvcNAQELBQAwGTEXMBUGA1UEAwwOUGlubmVkIFRlc3QgQ0EwIBcNMjYxMjExMDcwMDMxWhgPMjEyNjExMTcwNzAwMzFaMBkxFzAVBgNVBAMMDlBpbm5lZCBUZXN0IENBMIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQCvcHN4PCY4WXk+TchHy9FoiSVKUVD1SGpfTQDEGPPv76zge+iy5vA1aSjyfU9x0fUvL9NIf2BtwyV2zOCUUhq4MWRv3ZoFJnSU8KQjZUBDhRuthdvpsruMJoV5V1XbIso6emi+HIkpI5pASLWBzmKLNyTqliD+XBW8dhqKcJHBFwIDAQABo2MwYTAdBgNVHQ4EFgQUBklZPpRxcfC71uTLxEAm878Fl5QwHwYDVR0jBBgwFoAUBklZPpRxcfC71uTLxEAm878Fl5QwDwYDVR0TAQH/BAUwAwEB/zAOBgNVHQ8BAf8EBAMCAgQwDQYJKoZIhvcNAQELBQADgYEAIOsAp5rQldO2RdjZ9vw5ngfXYAPueb9r+V7mla/mx0DM/hsENvq+h0oSteyL4aW9bbxekbdQFwTxdLL3jsHdicnwGUTQHXP5UmC4PKJp84OQREQ5tgLUAKJJune4t+dpoLjmJVFSoPx5tUCIsN0PXak4Zvyx0y71xaHtHSBqCpE=";
        private const string OtherCa = "MIICHjCCAYegAwIBAgIUWBusjkRYVv6xg7F94e7QsOIyJrQwDQYJKoZIhvcNAQELBQAwGDEWMBQGA1UEAwwNT3RoZXIgVGVzdCBDQTAgFw0yNjEyMTEwNzAwMzFaGA8yMTI2MTExNzA3MDAzMVowGDEWMBQGA1UEAwwNT3RoZXIgVGVzdCBDQTCBnzANBgkqhkiG9w0BAQEFAAOBjQAwgYkCgYEAm+v0XZwvt+hlxgAeu6/ri0gQop6/c6ndJdsn4fTAGthAQ2oFbHhv/SCVPe/QpjkRkWL7SxvPVQYTGMO3Ophv78vtjyPFMVn9sNSiiM3MlZh92d9sJHnhxrt1B8aYOeLky0moEAQppOcUSus/EMA6HMUDRMSZLNANRdA4WcXjxysCAwEAAaNjMGEwHQYDVR0OBBYEFGHjiTktQMJG3etLJ8of9r+clawkMB8GA1UdIwQYMBaAFGHjiTktQMJG3etLJ8of9r+clawkMA8GA1UdEwEB/wQFMAMBAf8wDgYDVR0PAQH/BAQDAgIEMA0GCSqGSIb3DQEBCwUAA4GBACQnBCh8txWyMK+p/oiGMbJAj8OMFfhT+c4kvLW6PPSYGWJJKMfteft9kgAtnLmRQ8VoWMDq90yiRbpXvGp77yxiz6rLR8vFcXhP34oVbjJVKpTpcyQX1pOIcFRswlozbjm/iodJZXtX+TYtb2W96Ynlb8NVZA8suZ6ZT2TGkf3X";
        private const string Localhost = "MIICGzCCAYSgAwIBAgIUBUJcB+Zuhgl9heBumYtC0MSdr7kwDQYJKoZIhvcNAQELBQAwGTEXMBUGA1UEAwwOUGlubmVkIFRlc3QgQ0EwIBcNMjYxMjExMDcwMDMxWhgPMjEyNjExMTcwNzAwMzFaMBQxEjAQBgNVBAMMCWxvY2FsaG9zdDCBnzANBgkqhkiG9w0BAQEFAAOBjQAwgYkCgYEAlMYxrWVYETMGopFxNFmbJnJ6brmhDNPIjwcED/drPCrT1fOAu+Y+Hjuv/2JhJm1ajMkM2uX2Cjkb0SToZQod3fpdkdER1GKuZWi/rfOU82StqWayvwI5pNX6sUPAJee6ysmOGmNNuR+om3xiGoiWhjQHAnM+rNW54tPTCDo2kNECAwEAAaNjMGEwCQYDVR0TBAIwADAUBgNVHREEDTALgglsb2NhbGhvc3QwHQYDVR0OBBYEFK9C7HNMOwSee0extH0OvCcncHdFMB8GA1UdIwQYMBaAFAZJWT6UcXHwu9bky8RAJvO/BZeUMA0GCSqGSIb3DQEBCwUAA4GBAH5sRKZN4Y5Rp9lodslfIt54OL4GBcp/k6bO3MX3OJqMDC2RrA76t5eOhbFfkHwUtBJcgpMDGubk4SaXU4OwChHRbM5OmCRVmZlZy+FhHxxIR2813akMDjD5utwjguVx54pLMI2pZOQy/7aC86zSFeKWpTi+DG5jSajQxmWiCNau";

        [Theory]
        [InlineData(PinnedCa, Localhost, SslPolicyErrors.RemoteCertificateChainErrors, true)]
        [InlineData(OtherCa, Localhost, SslPolicyErrors.RemoteCertificateChainErrors, false)]
        [InlineData(PinnedCa, Localhost, SslPolicyErrors.RemoteCertificateNameMismatch, false)]
        public void AcceptsOnlyACertificateThatChainsToAPinnedCa(string pinned, string server, SslPolicyErrors errors, bool accepted)
        {
            // The pinned collection holds only the CA of the row, so the OtherCa row pins a CA
            // that did not issue the server certificate.
            var service = new ServerCertificateService(new X509Certificate2Collection(new X509Certificate2(Convert.FromBase64String(pinned))));

            // Sender and chain are null, so across the rows only the server certificate, the
            // reported policy errors and the pin vary: chain errors pass only when the issuing CA
            // is pinned, and a name mismatch fails even then.
            Assert.Equal(accepted, service.ValidateServerCertificate(null, new X509Certificate2(Convert.FromBase64String(server)), null, errors));
        }
    }
}
