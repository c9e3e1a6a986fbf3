/*
 * Writes a list of lines to a file under the game's data path in ModData, inside a folder named
 * after the current world's seed.
 */
using System.Collections.Generic;
using System.IO;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace SharedLibrary
{
    public class PatchWriter
    {
        private string GetWorldId(ICoreAPI api)
        {
            return api?.World?.Seed.ToString();
        }

        public void CreatePatchFile(string filename, List<string> content, ICoreAPI api)
        {
            
            var dataPath = Path.Combine(GamePaths.DataPath, "ModData", GetWorldId(api), filename);

            string[] lines = content.ToArray();

            // Creates the seed folder if needed; the StreamWriter then replaces any existing file
            // of that name.
            Directory.CreateDirectory(Path.GetDirectoryName(dataPath));

            using (var sw = new StreamWriter(dataPath))
            {
                foreach (string line in lines)
                    sw.WriteLine(line);

            }
  
        }
    }
}
