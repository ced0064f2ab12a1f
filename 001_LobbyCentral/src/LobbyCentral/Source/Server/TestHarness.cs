/*
 * Console host that starts LobbyCentralServer and keeps the process alive until Enter is pressed,
 * while the timers run on background threads.
 */
using AppServerService;
using System;

namespace AppServerService
{
    class TestHarness
    {
        static void Main()
        {
            try
            {
                Console.WriteLine("Starting remoting service");
                LobbyCentralServer service = new LobbyCentralServer();
                if (service.InitializeServer())
                {
                    Console.WriteLine("Remoting service started");

                    // Blocks here while the timers work; pressing Enter only prints shutdown text,
                    // nothing is stopped.
                    Console.ReadLine();

                    Console.WriteLine("Shutting down server");
                    Console.Write("Server stopped");
                }
                else
                {
                    Console.WriteLine("Server failed to start");
                }

                Console.ReadLine();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.ReadLine();
            }
        }
    }
}
