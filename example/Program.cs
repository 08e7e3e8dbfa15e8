// The host example: it does the host's part that Unity's player would do. It loads the game's
// scenes on the engine stand-in and reads commands from standard input, one a line, until `quit`,
// the end of input or Application.Quit.
using System;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            var host = new Host();
            string line;
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
                if (!host.Run(line)) break;
        }
    }
}
