/*
 * Command-line entry point for the host: reads the --window and --frames switches, keeps the local
 * servers running from data.json for the whole run, builds the scene and then steps frames until
 * the count runs out or the game asks to quit.
 */
using System;
using System.IO;
using StandInServers;
using UnityEngine;

namespace Host
{
    static class Program
    {
        /// <summary>host [--window] [--frames N]: starts the stand-in servers, builds the scene and runs frames.</summary>
        static int Main(string[] args)
        {
            bool window = Array.IndexOf(args, "--window") >= 0;
            int frames = 300;
            int at = Array.IndexOf(args, "--frames");
            // A --frames given as the last argument has no value and leaves the default of 300; a
            // value that is not an integer makes int.Parse throw before any server starts.
            if (at >= 0 && at + 1 < args.Length) frames = int.Parse(args[at + 1]);

            string here = AppDomain.CurrentDomain.BaseDirectory;
            string data = Path.Combine(here, "data");
            using (Servers.Start(Path.Combine(data, "data.json")))
            {
                HostScene.Build(window, Path.Combine(here, "StreamingAssets"), Path.Combine(data, "files"));
                for (int i = 0; i < frames && !Application.QuitRequested; i++)
                {
                    // Each frame advances game time by 1/30 s, and realTime paces it against the
                    // wall clock.
                    PlayerLoop.RunFrames(1, 1f / 30f, realTime: true);
                }
                Console.WriteLine("host: ran " + Time.frameCount + " frames, " + PlayerLoop.Exceptions.Count + " exceptions logged");
                PlayerLoop.Quit();
                return 0;
            }
        }
    }
}
