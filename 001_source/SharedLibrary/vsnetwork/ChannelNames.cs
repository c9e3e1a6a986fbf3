/*
 * Holds the network channel names used for claim info requests and responses.
 */
namespace SharedLibrary.vsnetwork
{
    public class ChannelNames
    {
        /// <summary>
        /// The private constructor leaves only the static names for use.
        /// </summary>
        ChannelNames() { }

        public static readonly string ClaimInfoRequest = "ClaimInfoRequestChannel";
        public static readonly string ClaimInfoRespone = "ClaimInfoResponseChannel";
    }
}
