/*
 * Base for Viber reply DTOs: the JSON "status" field that ViberResponse checks for Success.
 */
using Json;

namespace Assets.Model.Base.Network.ViberServer
{
	public class ViberDto
	{
		[JsonAttribute("status")]
		public ViberErrorCode Status;
	}
}
