// The host's start: starts the stand-ins of the game's servers on this machine and points the game at them,
// builds the start scene and runs the game on typed device input until standard input ends or "quit"; the
// game's log lines go to standard error, the host's own lines to standard output.
// The news messages stand-in serves messages.json beside the program (host/messages.json). The receipt
// validation stand-in refuses every receipt. A stand-in whose setting is already given is not started.
using System;
using System.IO;
using Briteto;
using Servers;
using UnityEngine;

namespace Flipper.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("Flipper: save data and PlayerPrefs in " + Application.persistentDataPath + "; 'help' lists the commands.");
            using (LocalHttpServer messages = Serve(new MessagesServer(Path.Combine(AppContext.BaseDirectory, "messages.json")), BritetoMessageManager.MESSAGES_URL_ENVIRONMENT_VARIABLE, "news messages"))
            using (LocalHttpServer receipts = Serve(new ReceiptValidationServer(), ReceiptValidationManager.VALIDATION_URL_ENVIRONMENT_VARIABLE, "receipt validation"))
            {
                StartScene.Build();
                Device device = new Device(Console.Out);
                device.Frame();
                string line;
                while ((line = Console.ReadLine()) != null && device.Execute(line))
                {
                }
                Engine.Quit();
            }
            return 0;
        }

        /// <summary>Starts a server stand-in and points the game's setting at it, unless the setting is given.</summary>
        static LocalHttpServer Serve(LocalHttpServer server, string setting, string what)
        {
            string given = Environment.GetEnvironmentVariable(setting);
            if (!string.IsNullOrEmpty(given))
            {
                Console.WriteLine("Flipper: " + what + " at " + given + " (" + setting + ")");
                return null;
            }
            server.Start();
            Environment.SetEnvironmentVariable(setting, server.Url);
            Console.WriteLine("Flipper: " + what + " stand-in at " + server.Url
                + (server is MessagesServer m ? " serving " + m.MessagesFilePath : " (refuses every receipt)"));
            return server;
        }
    }
}
