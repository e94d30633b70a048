/*
 * Builds lowercase hexadecimal MD5 digests of strings, byte arrays or streams, and a request
 * signature from the request pre-seed, the data and a seed concatenated in that order.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Assets.Model.Base.Network.GameServer.Utils
{
	public static class SignatureUtils
	{
		public const string RequestSignaturePreSeed = "REQUEST_SIGNATURE_PRESEED";
		public const string ResponseSignaturePreSeed = "RESPONSE_SIGNATURE_PRESEED";

		public static string GenerateRequestSignature(string data, string seed)
		{
			return GetMd5Hash(RequestSignaturePreSeed + data + seed);
		}

		public static string GetMd5Hash(string value)
		{
			var enc = new UTF8Encoding();
			// Strings are hashed as their UTF-8 bytes.
			var bytes = enc.GetBytes(value);
			return GetMd5Hash(bytes);
		}

		public static string GetMd5Hash(byte[] bytes)
		{
			var md5 = new MD5CryptoServiceProvider();
			var encryptedBytes = md5.ComputeHash(bytes);
			var result = new StringBuilder();
			foreach (var b in encryptedBytes)
			{
				// Each byte is padded to two hex digits, for example 10 becomes "0a" rather than
				// "a", so the 16 digest bytes give 32 characters.
				result.Append(Convert.ToString(b, 16).PadLeft(2, '0'));
			}

			return result.ToString().PadLeft(32, '0');
		}

		public static string GetMd5Hash(Stream stream)
		{
			var md5 = new MD5CryptoServiceProvider();
			var encryptedBytes = md5.ComputeHash(stream);
			var result = new StringBuilder();
			foreach (var b in encryptedBytes)
			{
				result.Append(Convert.ToString(b, 16).PadLeft(2, '0'));
			}

			return result.ToString().PadLeft(32, '0');
		}
	}
}
