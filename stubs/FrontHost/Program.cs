// Stand-in for the front, which is not rebuilt: it hosts the plug-in as the front does, behind the licence check,
// and no licence server answers here, so the check always refuses.
using System;
using System.Reflection;
using Plugin;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;

namespace FrontHost
{
    public class TillLog : ILog
    {
        public void Info(string message) => Console.WriteLine("INFO " + message);

        public void Warn(string message) => Console.WriteLine("WARN " + message);

        public void Error(string message) => Console.WriteLine("ERROR " + message);

        public void Error(string message, Exception exception) => Console.WriteLine("ERROR " + message + " " + exception);
    }

    // Terminal name, group name, restaurant name, department code and company name, in that order; one not given is null.
    public class Operations : IOperationService
    {
        private readonly Terminal _terminal;
        private readonly TerminalsGroup _terminalsGroup;
        private readonly Restaurant _restaurant;

        public Operations(params string[] args)
        {
            string Arg(int i) => i < args.Length ? args[i] : null;
            if (Arg(0) != null)
                _terminal = new Terminal { Id = Guid.NewGuid(), Name = Arg(0) };
            if (Arg(1) != null)
                _terminalsGroup = new TerminalsGroup { Id = Guid.NewGuid(), Name = Arg(1) };
            if (Arg(2) != null)
                _restaurant = new Restaurant
                {
                    Name = Arg(2), DepartmentCode = Arg(3), CompanyName = Arg(4), DepartmentId = Guid.NewGuid()
                };
        }

        public Terminal GetHostTerminal() => _terminal;

        public TerminalsGroup GetHostTerminalsGroup() => _terminalsGroup;

        public Restaurant GetHostRestaurant() => _restaurant;
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            PluginContext.Log = new TillLog();
            PluginContext.Operations = new Operations(args);
            var moduleId = typeof(EntryPoint).GetCustomAttribute<PluginLicenseModuleIdAttribute>().ModuleId;
            if (!IsLicensed(moduleId))
            {
                PluginContext.Log.Error($"No licence for module {moduleId}: the plug-in is not loaded.");
                return 1;
            }

            using (new EntryPoint())
            {
                Console.ReadLine();
            }

            return 0;
        }

        // No licence server answers here, so no module is ever licensed.
        private static bool IsLicensed(int moduleId) => false;
    }
}
