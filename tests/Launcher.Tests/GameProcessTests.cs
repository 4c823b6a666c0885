/*
 * Checks the exact JSON text that UnityLaunchMessage builds for the game. Ids left unset come out
 * as -1, and because the comparison is on the whole string, the field order and spacing are part
 * of the format.
 */
using OBTENEX.Windows.ClientCommon.AppCommunication;
using Xunit;

namespace Launcher.Tests
{
    // What the launcher hands the game.
    public class GameProcessTests
    {
        [Fact]
        public void TheLaunchMessageIsJsonWithMinusOneForMissingIds()
        {
            var message = new UnityLaunchMessage { ModuleId = 12, ClientId = 7, Token = "abc" };

            Assert.Equal("{\"ModuleId\": 12, \"ProgramId\": -1, \"ClientId\": 7, \"AuthToken\": \"abc\"}",
                         message.GetMessage());
        }
    }
}
