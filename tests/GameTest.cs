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
        protected Game Game;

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
            beforeStart?.Invoke(Game);
            Game.Start();
            return Game;
        }

        public void Dispose() => Game?.LeaveWorld();
    }
}
