// The host's part: a stand-in for the engine's player loop at launch, not part of the game (see GameStart.cs).
//     dotnet run --project 005_Activity/Example -- -portalurl=http://localhost:<port>/ -version=<version>
// The arguments are those the launcher gives the game; the game reads them itself (BrowserApp/StartupArgsParser).
namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            GameStart.Run();
            return 0;
        }
    }
}
