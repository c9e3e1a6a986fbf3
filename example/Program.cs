// Plays the game's part for the named mods: loads them, starts both sides as single player, lets the player join,
// runs 10 seconds of game time, prints the screen and the log, then leaves the world.
// Usage: dotnet run --project example -- <mod folder>... [--data <game data folder>]
using System;
using System.Collections.Generic;
using Vintagestory;
using Vintagestory.API.Config;

var modFolders = new List<string>();
string dataPath = null;
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--data" && i + 1 < args.Length) dataPath = args[++i];
    else modFolders.Add(args[i]);
}
if (modFolders.Count == 0)
{
    Console.WriteLine("Usage: dotnet run --project example -- <mod folder>... [--data <game data folder>]");
    return 1;
}

var game = new Game(dataPath);
Console.WriteLine("Game data folder: " + GamePaths.DataPath);
foreach (string folder in modFolders)
{
    LoadedMod mod = game.LoadMod(folder);
    Console.WriteLine("Loaded mod " + mod.Info.Name + " (" + mod.Info.ModID + " " + mod.Info.Version + ")");
}
game.Start();
game.Tick(10000);

Console.WriteLine();
Console.WriteLine("Screen:");
Console.WriteLine(game.Screen());
Console.WriteLine();
Console.WriteLine("Log:");
foreach (string line in game.Log) Console.WriteLine(line);

game.LeaveWorld();
Console.WriteLine();
Console.WriteLine("Left the world; mod files are in " + GamePaths.ModConfig);
return 0;
