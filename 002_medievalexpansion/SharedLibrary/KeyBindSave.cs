/*
 * Holds a key binding, a key code plus Alt, Ctrl and Shift flags, in protobuf form. Member numbers
 * 1 to 4 define the serialized layout, and the empty constructor lets the deserializer create
 * instances.
 */
using ProtoBuf;
namespace SharedLibrary
{
    [ProtoContract]
    public class KeyBindSave
    {
        [ProtoMember(1)]
        public int KeyCode { get; set; } 

        [ProtoMember(2)]
        public bool UseAlt { get; set; }

        [ProtoMember(3)]
        public bool UseCtrl { get; set; }

        [ProtoMember(4)]
        public bool UseShift { get; set; }


        public KeyBindSave()
        {

        }

        public KeyBindSave(int keyCode, bool useAlt, bool useCtrl, bool useShift)
        {
            KeyCode = keyCode;
            UseAlt = useAlt;
            UseCtrl = useCtrl;
            UseShift = useShift;

        }

    }
}
