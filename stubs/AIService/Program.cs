// Stand-in for the AI and speech services (see StandInAIService.cs): runs it on loopback until Ctrl+C.
//     dotnet AIService.dll [--port N]
// The port comes from --port, else the AI_SERVICE_PORT setting (environment), else 8081.
using System;
using System.Threading;

namespace AIService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var i = Array.IndexOf(args, "--port");
            var port = int.TryParse(i >= 0 && i + 1 < args.Length ? args[i + 1] : Environment.GetEnvironmentVariable("AI_SERVICE_PORT"), out var p) ? p : 8081;

            using var service = new StandInAIService(port).Start();
            Console.WriteLine($"AI service stand-in listening on {service.Url}");
            Console.WriteLine($"  Azure_Token_Uri      {service.Url}");
            Console.WriteLine($"  Azure_AgentsEndpoint {service.Url}api/projects/aiagent-project");
            Console.WriteLine($"  OpenAI_Uri           {service.Url}v1");
            Console.WriteLine($"  ElevenLabs_TTS_Uri   {service.Url}v1/text-to-speech");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
            return 0;
        }
    }
}
