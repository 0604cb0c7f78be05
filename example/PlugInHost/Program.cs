using System;
using System.IO;

namespace PlugInHost
{
    /// <summary>dotnet run --project example/PlugInHost -- input.json: runs one job and prints what came back</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: PlugInHost <input.json>");
                return 2;
            }
            RunResult result = PlugInRunner.Run(File.ReadAllText(args[0]));
            Console.Write(result.Text);
            return result.IsSuccess ? 0 : 1;
        }
    }
}
