// Stand-in for the Neevia docuPrinter PDF printer driver (a device driver, not rebuilt here): does its part for
// PDFSignalWatcher. "Printing" PDF_FILE sets the OutputPath registry value to OUTPUT_FOLDER, copies the PDF
// there and drops NAME.done into the signals folder.
using System;
using System.IO;
using Microsoft.Win32;

namespace DocuPrinter
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: DocuPrinter PDF_FILE OUTPUT_FOLDER");
                return 1;
            }

            string outputFolder = Path.GetFullPath(args[1]);
            Directory.CreateDirectory(outputFolder);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\NEEVIA\Neevia docuPrinter"))
            {
                key.SetValue("OutputPath", outputFolder);
            }

            string name = Path.GetFileNameWithoutExtension(args[0]);
            File.Copy(args[0], Path.Combine(outputFolder, name + ".pdf"), true);

            string signalFolder = Environment.ExpandEnvironmentVariables(@"%ProgramData%\PDFPrinterSignal\Signals\");
            Directory.CreateDirectory(signalFolder);
            File.WriteAllText(Path.Combine(signalFolder, name + ".done"), string.Empty);

            Console.WriteLine("Printed " + name + ".pdf to " + outputFolder);
            return 0;
        }
    }
}
