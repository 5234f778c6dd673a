// The host's part for the engine stand-in: hands the game's assembly to the stand-in's player,
// which runs it on standard input and output. The command line reaches the game through
// Environment.GetCommandLineArgs, as in the engine.
using System;
using System.Reflection;
using UnityEngine.Hosting;

static class Program
{
    static int Main() => Player.Run(Assembly.Load("Assembly-CSharp"), Console.In, Console.Out);
}
