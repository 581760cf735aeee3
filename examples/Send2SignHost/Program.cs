using System;
using Pelralin.Send2SignPlugin;

namespace Send2SignHost
{
    /// <summary>
    /// Does the host application's part for the Send2Sign plug-in helpers: this assembly holds the Resources that
    /// the plug-in reads, and its config names it in PluginHosApp. Send2SignHost [KEY]
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine(LocalizationProvider.GetLocalizedValue<string>("SendToSign"));
            Console.WriteLine(LocalizationProvider.GetLocalizedValueFormat("DocumentSent", "contract.pdf", 3));
            if (args.Length > 0)
            {
                Console.WriteLine(args[0] + ": " + (LocalizationProvider.GetLocalizedValue<string>(args[0]) ?? "(null)"));
            }
        }
    }
}
