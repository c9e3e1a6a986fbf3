/*
 * Writes a list of text lines to a file under the game data path, in ModData and then a folder
 * named after the world seed.
 */
using System.Collections.Generic;
using System.IO;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace SharedLibrary
{
    public class PatchWriter
    {
        /// <summary>
        /// Returns null when the API or its world is null.
        /// </summary>
        private string GetWorldId(ICoreAPI api)
        {
            return api?.World?.Seed.ToString();
        }

        public void CreatePatchFile(string filename, List<string> content, ICoreAPI api)
        {
            var filePath = Path.Combine(GamePaths.DataPath, "ModData", GetWorldId(api), filename);
            var linesArray = content.ToArray();
            // Creates the target folder first so the writer can open the file; an existing file is
            // overwritten.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            using (StreamWriter file = new StreamWriter(filePath))
            {
                foreach (var line in linesArray)
                    file.WriteLine(line);
            }
        }
    }
}
