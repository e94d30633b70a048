using System.IO;
using System.Text;
using Assets.Model.Base.Network.GameServer.Utils;

namespace Assets.Model.Base.Network.HttpServer.Utils
{
	/// <summary>
	/// Reads a reply body as text. A signed reply starts with a line of 32 hex digits, the MD5 of
	/// secret + JSON + request seed; Json is the text after that line. An unsigned reply (auth,
	/// tracker) is all JSON.
	/// </summary>
	public class ResponseReader
	{
		private const int SignatureLength = 32;

		private readonly string _signature;

		public ResponseReader(MemoryStream stream, string charset)
		{
			var encoding = string.IsNullOrEmpty(charset) ? Encoding.UTF8 : Encoding.GetEncoding(charset);
			var text = encoding.GetString(stream.ToArray());
			if (text.Length > SignatureLength && text[SignatureLength] == '\n' && IsHex(text, SignatureLength))
			{
				_signature = text.Substring(0, SignatureLength);
				text = text.Substring(SignatureLength + 1);
			}
			Json = text;
		}

		public string Json { get; private set; }

		public bool IsValid(string secretName, string seed)
		{
			return _signature != null && _signature == SignatureUtils.GetMd5Hash(secretName + Json + seed);
		}

		private static bool IsHex(string text, int length)
		{
			for (var i = 0; i < length; i++)
			{
				if (!System.Uri.IsHexDigit(text[i])) return false;
			}
			return true;
		}
	}
}
