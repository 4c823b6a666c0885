/*
 * String reasons for a refused competition play: not available, outside the window, patient
 * caller, unknown competition or invalid participant.
 */
namespace OBTENEX.Portal.Contract.WCFModels
{
    public static class WCFCompetitionPlayRefusal
    {
        public const string NotAvailable = "NotAvailable";
        public const string OutsideWindow = "OutsideWindow";
        public const string PatientCaller = "PatientCaller";
        public const string UnknownCompetition = "UnknownCompetition";
        public const string InvalidParticipant = "InvalidParticipant";
    }
}
