using System;
using System.Collections.Generic;
using System.Threading;

using DesktopClient;
using SelriRix.Messaging;
using SelriRix.Scheduler;

namespace DesktopClientExample
{
    /// <summary>
    /// Connects to the running desktop service, prints its status and schedule tasks, then prints
    /// the messages it forwards for the given number of seconds (default 30).
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            int seconds = args.Length > 0 ? Convert.ToInt32(args[0]) : 30;

            // The proxy connects in the background and then sends ConnectionEstablished to its subscribers.
            ManualResetEvent connected = new ManualResetEvent(false);
            DesktopServiceProxy proxy = DesktopServiceProxy.Instance();
            proxy.OnServerMessage += delegate (Message message)
            {
                Console.WriteLine("Message: {0} {1}", message.Command.Request, message.Command);
                if (message.Command.Request == RequestType.ConnectionEstablished)
                {
                    connected.Set();
                }
            };

            if (!connected.WaitOne(seconds * 1000))
            {
                Console.WriteLine("The desktop service did not answer within {0} s", seconds);
                Environment.Exit(1);
            }

            string[] status = proxy.GetStatus();
            Console.WriteLine("Status:");
            foreach (string line in status ?? new string[0])
            {
                Console.WriteLine("  {0}", line);
            }

            List<Task> tasks = proxy.GetScheduleTasks();
            Console.WriteLine("Schedule tasks: {0}", tasks == null ? 0 : tasks.Count);
            foreach (Task task in tasks ?? new List<Task>())
            {
                Console.WriteLine("  {0} {1} {2}", task.ID, task.Schedule, task.Command);
            }

            Thread.Sleep(seconds * 1000);
            proxy.Stop();
            // The proxy's heartbeat thread ends only after its next sleep.
            Environment.Exit(0);
        }
    }
}
