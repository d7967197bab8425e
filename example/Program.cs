using System;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Starts the game: options --url ADDRESS (the page address) and --seed N (repeatable runs),
    /// then one command a line on standard input until its end, quit or End Game.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--url") Application.absoluteURL = args[i + 1];
                else if (args[i] == "--seed") UnityEngine.Random.InitState(int.Parse(args[i + 1]));
            }
            var player = new Player(Scene.Load(), Console.Out);
            player.Wait(0.1f);
            string line;
            while (!player.HasQuit && (line = Console.ReadLine()) != null)
            {
                player.Run(line);
            }
        }
    }
}
