// Stand-in for the EasyPipes library (named-pipe RPC): the Server answers each call that a Client proxy sends
// by invoking the named method of the object registered under the interface's name.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EasyPipes
{
    public class Server
    {
        private readonly string pipeName;
        private readonly Dictionary<string, (Type type, object instance)> services = new Dictionary<string, (Type, object)>();
        private CancellationTokenSource stop;
        private Task listening;

        public Server(string pipeName)
        {
            this.pipeName = pipeName;
        }

        public void RegisterService<T>(T instance)
        {
            services[typeof(T).Name] = (typeof(T), instance);
        }

        public void Start()
        {
            stop = new CancellationTokenSource();
            // The first pipe is open when Start returns, so a client may connect at once.
            var first = NewPipe();
            listening = Task.Run(() => Listen(first, stop.Token));
        }

        public void Stop()
        {
            stop.Cancel();
            listening.Wait();
        }

        private NamedPipeServerStream NewPipe()
        {
            return new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }

        private async Task Listen(NamedPipeServerStream pipe, CancellationToken token)
        {
            for (; ; pipe = NewPipe())
            {
                try
                {
                    await pipe.WaitForConnectionAsync(token);
                }
                catch (OperationCanceledException)
                {
                    pipe.Dispose();
                    return;
                }
                var connected = pipe;
                _ = Task.Run(() => Answer(connected));
            }
        }

        private void Answer(NamedPipeServerStream pipe)
        {
            using (pipe)
            {
                var reply = new JObject();
                try
                {
                    var call = JObject.Parse(new StreamReader(pipe).ReadLine());
                    var (type, instance) = services[(string)call["Service"]];
                    var method = type.GetMethod((string)call["Method"]);
                    var args = method.GetParameters().Select((p, i) => call["Parameters"][i].ToObject(p.ParameterType)).ToArray();
                    var result = method.Invoke(instance, args);
                    if (result != null)
                    {
                        reply["Return"] = JToken.FromObject(result);
                    }
                }
                catch (Exception e)
                {
                    reply["Error"] = (e is TargetInvocationException ? e.InnerException : e).Message;
                }
                new StreamWriter(pipe) { AutoFlush = true }.WriteLine(reply.ToString(Formatting.None));
            }
        }
    }
}
