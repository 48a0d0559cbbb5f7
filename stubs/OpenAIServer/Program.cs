// Stand-in for the OpenAI chat completions API: serves ChatServer on 127.0.0.1 until the process is killed.
using System;
using System.Threading;

namespace OpenAIServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            ChatServer server = new ChatServer(int.Parse(args[0]));
            server.Start();
            Console.WriteLine("OpenAIServer listening on http://127.0.0.1:" + server.Port + "/v1");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
