/*
 * Holds one key binding, a key code plus Alt, Ctrl and Shift flags, which all default to false.
 */
using ProtoBuf;
using Vintagestory.API.Client;

namespace SharedLibrary
{
  public class KeyBindSave
  {
    public int KeyCode { get; set; }

    public bool UseAlt { get; set; } = false;

    public bool UseCtrl { get; set; } = false;

    public bool UseShift { get; set; } = false;


    /// <summary>
    /// Lets an instance be created empty and filled through the property setters.
    /// </summary>
    public KeyBindSave() { }

    public KeyBindSave(int keyCode, bool useAlt, bool useCtrl, bool useShift)
    {
      KeyCode = keyCode;
      UseAlt = useAlt;
      UseCtrl = useCtrl;
      UseShift = useShift;
    }
  }
}
