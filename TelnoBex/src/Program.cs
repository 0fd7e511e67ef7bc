/*
 * Registers one TelnoBexServer instance as the ITelnoBexServer service on the shared pipe name,
 * starts serving, then parks the main thread forever so the process stays alive.
 */
using System;
using System.Threading;
using TelnoBex.Interface;

namespace TelnoBex
{
    public static class Program
    {
        /// <summary>Serves the analytics pipe until the process is stopped (Ctrl+C).</summary>
        public static void Main()
        {
            var server = new EasyPipes.Server(NetPowAnalysis.TelnoBexPipe.Name);
            server.RegisterService<ITelnoBexServer>(new TelnoBexServer());
            server.Start();
            Console.WriteLine($"TelnoBex serves the pipe {NetPowAnalysis.TelnoBexPipe.Name}, posting to {TelnoBexServer.AnalyticsUrl}; Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
