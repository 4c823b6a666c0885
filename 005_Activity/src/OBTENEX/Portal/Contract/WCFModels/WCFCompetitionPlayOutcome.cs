/*
 * String outcomes a competition play post can report: created, replay, conflict or refused.
 */
namespace OBTENEX.Portal.Contract.WCFModels
{
    public static class WCFCompetitionPlayOutcome
    {
        public const string Created = "Created";
        public const string Replay = "Replay";
        public const string Conflict = "Conflict";
        public const string Refused = "Refused";
    }
}
