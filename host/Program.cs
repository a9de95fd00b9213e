// The host's start: builds the start scene and runs the game on typed device input until standard input
// ends or "quit"; the game's log lines go to standard error, the host's own lines to standard output.
using System;
using UnityEngine;

namespace Flipper.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("Flipper: save data and PlayerPrefs in " + Application.persistentDataPath + "; 'help' lists the commands.");
            StartScene.Build();
            Device device = new Device(Console.Out);
            device.Frame();
            string line;
            while ((line = Console.ReadLine()) != null && device.Execute(line))
            {
            }
            Engine.Quit();
            return 0;
        }
    }
}
