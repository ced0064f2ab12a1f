/*
 * Process entry point that hands a new LobbyCentralService to the Windows service runtime.
 */
using System.ServiceProcess;

namespace AppServerService
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new LobbyCentralService());
        }
    }
}
