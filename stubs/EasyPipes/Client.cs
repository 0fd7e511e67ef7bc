// Stand-in for the EasyPipes library (named-pipe RPC): the Client's proxy for an interface sends each call,
// its method name and arguments as one line of JSON, over the named pipe and returns the Server's answer.
using System;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EasyPipes
{
    public class Client
    {
        public string PipeName { get; }

        /// <summary>Milliseconds to wait for the server; after that the call throws TimeoutException.</summary>
        public int Timeout { get; set; } = 500;

        public Client(string pipeName)
        {
            PipeName = pipeName;
        }

        public T GetServiceProxy<T>()
        {
            var proxy = DispatchProxy.Create<T, Proxy<T>>();
            ((Proxy<T>)(object)proxy).Client = this;
            return proxy;
        }

        internal object Call(string service, MethodInfo method, object[] args)
        {
            using (var pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut))
            {
                pipe.Connect(Timeout);
                var writer = new StreamWriter(pipe) { AutoFlush = true };
                writer.WriteLine(new JObject
                {
                    ["Service"] = service,
                    ["Method"] = method.Name,
                    ["Parameters"] = JArray.FromObject(args ?? new object[0]),
                }.ToString(Formatting.None));
                var line = new StreamReader(pipe).ReadLine() ?? throw new IOException("The server closed the pipe without an answer.");
                var reply = JObject.Parse(line);
                if (reply["Error"] != null)
                {
                    throw new InvalidOperationException((string)reply["Error"]);
                }
                return method.ReturnType == typeof(void) ? null : reply["Return"]?.ToObject(method.ReturnType);
            }
        }
    }

    public class Proxy<T> : DispatchProxy
    {
        internal Client Client;

        protected override object Invoke(MethodInfo targetMethod, object[] args) => Client.Call(typeof(T).Name, targetMethod, args);
    }
}
