using Microsoft.Extensions.Configuration;

namespace FendaVia.Em2s.Host
{
    /// <summary>
    /// The console program that plays the part of the platform's host: it reads its settings
    /// (appsettings.json beside the program: the connection strings) and runs the command that its
    /// first argument names, one class per command.
    /// </summary>
    internal static class Program
    {
        private const string Usage =
            "Usage:\n" +
            "  configure FILE.xml   imports the configuration into a new version, validates and closes it\n" +
            "  export FILE.xml      exports the last version\n" +
            "  run [SAMPLES.csv]    runs the last closed version until the end of the input or Ctrl+C,\n" +
            "                       first saving the samples and computing from them";

        private static int Main(string[] args)
        {
            IConfiguration settings = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json")
                .Build();

            try
            {
                switch (args.FirstOrDefault())
                {
                    case "configure" when args.Length == 2:
                        return ConfigureCommand.Run(settings, args[1], Console.Out);
                    case "export" when args.Length == 2:
                        return ExportCommand.Run(settings, args[1], Console.Out);
                    case "run" when args.Length <= 2:
                        return RunCommand.Run(settings, args.ElementAtOrDefault(1), Console.In, Console.Out);
                    default:
                        Console.Error.WriteLine(Usage);
                        return 2;
                }
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception.Message);
                return 1;
            }
        }
    }
}
