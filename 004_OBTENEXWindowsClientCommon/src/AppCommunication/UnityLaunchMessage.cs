/*
 * Formats optional ids and a token as one JSON object line, writing -1 for each missing id and
 * quoting the token as given.
 */
namespace OBTENEX.Windows.ClientCommon.AppCommunication
{
    public class UnityLaunchMessage
    {
        public int? ModuleId { get; set; }
        public int? ProgramId { get; set; }
        public int? ClientId { get; set; }
        public string Token { get; set; }

        public string GetMessage()
        {
            return $"{{\"ModuleId\": {ModuleId ?? -1}, \"ProgramId\": {ProgramId ?? -1}, \"ClientId\": {ClientId ?? -1}, \"AuthToken\": \"{Token}\"}}";
        }
    }
}
