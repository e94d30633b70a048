using System.Security.Cryptography;
using System.Text;
using Assets.Model.Base.Network.GameServer.Utils;
using Xunit;

namespace Game.Tests.Network
{
    public class SignatureTests
    {
        [Fact]
        public void RequestSignatureIsLowerHexMd5OfPreSeedDataAndSeed()
        {
            var expected = new StringBuilder();
            foreach (var b in MD5.HashData(Encoding.UTF8.GetBytes("REQUEST_SIGNATURE_PRESEED{\"a\":1}s33d")))
                expected.Append(b.ToString("x2"));

            Assert.Equal(expected.ToString(), SignatureUtils.GenerateRequestSignature("{\"a\":1}", "s33d"));
        }
    }
}
