using ProtoBuf;
using Vintagestory.API.MathTools;

namespace SharedLibrary.vsnetwork
{
    /// <summary>
    /// Serializes all public properties implicitly. ClaimedBy starts as an empty string, not null.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class ClaimInfoData
    {
        public BlockPos RequesteBlockPos { get; set; }
        public string ClaimedBy { get; set; } = "";
    }
}
