/*
 * Computes the expected MD5 hex strings in the test and compares them with the request signer and
 * the reply reader, so the exact concatenation order is pinned.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Assets.Model.Base.Network.GameServer.Utils;
using Assets.Model.Base.Network.HttpServer.Utils;
using Xunit;

namespace Game.Tests.Network
{
    public class SignatureTests
    {
        [Fact]
        public void RequestSignatureIsLowerHexMd5OfPreSeedDataAndSeed()
        {
            var expected = new StringBuilder();
            // The expected value is the MD5 of the prefix, JSON and seed in that order, each byte
            // as two lowercase hex digits.
            foreach (var b in MD5.HashData(Encoding.UTF8.GetBytes("REQUEST_SIGNATURE_PRESEED{\"a\":1}s33d")))
                expected.Append(b.ToString("x2"));

            Assert.Equal(expected.ToString(), SignatureUtils.GenerateRequestSignature("{\"a\":1}", "s33d"));
        }

        /// <summary>A signed reply is a line of MD5(secret + JSON + seed) in hex, then the JSON.</summary>
        [Fact]
        public void ReplySignatureIsCheckedAgainstTheRequestSeed()
        {
            const string json = "{\"o\":5}";
            // ToHexString gives uppercase digits, so they are lowered to match the reader.
            var signature = System.Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("RESPONSE_SIGNATURE_SECRET" + json + "SignIn21001key"))).ToLowerInvariant();
            var reply = new ResponseReader(new MemoryStream(Encoding.UTF8.GetBytes(signature + "\n" + json)), null);

            Assert.Equal(json, reply.Json);
            Assert.True(reply.IsValid("RESPONSE_SIGNATURE_SECRET", "SignIn21001key"));
            // A seed that differs in one character gives another hash, so the check fails.
            Assert.False(reply.IsValid("RESPONSE_SIGNATURE_SECRET", "SignIn21002key"));
            // A reply with no signature line also fails the check.
            Assert.False(new ResponseReader(new MemoryStream(Encoding.UTF8.GetBytes(json)), null).IsValid("RESPONSE_SIGNATURE_SECRET", "SignIn21001key"));
        }
    }
}
