/*
 * Names the claim info request and response channels; the private constructor blocks
 * instantiation.
 */
namespace SharedLibrary.vsnetwork
{
	public class ChannelNames
	{
		private ChannelNames() { }

		public static readonly string ClaimInfoRequest = "ClaimInfoRequestChannel";
		public static readonly string ClaimInfoRespone = "ClaimInfoResponseChannel";
	}
}
