/*
 * Loads, defaults and saves a key binding kept as a client mod data file. Subclasses supply the
 * default through DefaultKeyBinding. LoadOrCreateKeyBinding reads the file and replaces it with
 * that default when its key code is 0. SaveKeyBindingToFile copies a KeyCombination into a new
 * KeyBindSave and writes it.
 */
using SharedLibrary;
using Vintagestory.API.Client;

namespace hudclock.src.busineslogic
{
	public abstract class AbstractLoadSaveKeybinding
	{
		protected abstract KeyBindSave DefaultKeyBinding();
		
		protected void AssignBinding(KeyBindSave keyBindSave, int keyCode, bool useAlt, bool useCtrl, bool useShift)
		{
			keyBindSave.KeyCode = keyCode;
			keyBindSave.UseAlt = useAlt;
			keyBindSave.UseCtrl = useCtrl;
			keyBindSave.UseShift = useShift;
		}

		protected KeyBindSave LoadOrCreateKeyBinding(ICoreClientAPI clientApi, string fileName, string modId)
		{
			KeyBindSave fileKeybindSave = clientApi.LoadOrCreateModDataFile<KeyBindSave>(fileName, modId);

			// well, this is a really small chance
			if(fileKeybindSave.KeyCode == 0)
            {
				// A key code of 0 counts as unset, so the default is written back at once and the
				// next load finds a real binding.
				fileKeybindSave = DefaultKeyBinding();
				clientApi.SaveModDataFile<KeyBindSave>(fileName, fileKeybindSave, modId);
            }
			return fileKeybindSave;
		}

		protected void SaveKeyBindingToFile(ICoreClientAPI clientApi, KeyCombination keyCombination, string fileName, string modId)
		{
			KeyBindSave keyBindSave = new KeyBindSave();
			AssignBinding(keyBindSave, keyCombination.KeyCode, keyCombination.Alt, keyCombination.Ctrl, keyCombination.Shift);
			clientApi.SaveModDataFile(fileName, keyBindSave, modId);
		}
	}
}
