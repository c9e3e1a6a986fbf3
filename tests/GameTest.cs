using System;
using System.IO;
using System.Linq;
using Vintagestory;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Starts the named mods in the game stand-in, as the game does, and leaves the world afterwards.</summary>
    public abstract class GameTest : IDisposable
    {
        /// <summary>
        /// The field is null until Start is called, which is why Dispose checks it.
        /// </summary>
        protected Game Game;

        /// <summary>
        /// The repository root is found by walking up from the test binaries to the folder that
        /// holds VintageStoryMods.slnx.
        /// </summary>
        public static string RepoRoot
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (!dir.GetFiles("VintageStoryMods.slnx").Any()) dir = dir.Parent;
                return dir.FullName;
            }
        }

        protected Game Start(string mod, bool singlePlayer = true, Action<Game> beforeStart = null, string dataPath = null)
        {
            Game = new Game(dataPath, singlePlayer);
            Game.LoadMod(Path.Combine(RepoRoot, mod));
            // The hook runs after the mod is loaded but before the game starts, so config files
            // written or extra mods loaded here are seen at startup.
            beforeStart?.Invoke(Game);
            Game.Start();
            return Game;
        }

        /// <summary>Soil at y = 0 from (0, 0) to (size - 1, size - 1).</summary>
        protected void Ground(int size = 12)
        {
            for (int x = 0; x < size; x++)
                for (int z = 0; z < size; z++)
                    Game.SetBlock("game:soil", new Vintagestory.API.MathTools.BlockPos(x, 0, z));
        }

        public void Dispose() => Game?.LeaveWorld();
    }
}
