/*
 * Uploads a user save to the portal. The constructor serializes the save object into a compact
 * UTF-8 string and records its SaveId. ProcessItem stamps the last-modified time onto the request
 * before calling SaveUserData.
 */
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;

// ReSharper disable once CheckNamespace
namespace WCF.Commands
{
    /// <summary>
    /// A command to save out save data <see cref="UserSaveData"/> to the cloud online patient portal.
    /// </summary>
    public class SaveUserDataCommand : WebCommand<WCFUserDataRequest, WCFPingResponse>
    {
        /// <summary>
        /// Kept from construction so that the time sent is when the save changed, not when the
        /// command runs.
        /// </summary>
        private readonly System.DateTime _lastModifiedTimestamp;

        public SaveUserDataCommand(General.Save.UserSaveData saveData, System.DateTime lastModifiedUtc)
        {
            _lastModifiedTimestamp = lastModifiedUtc;

            // Serialize Data to a string
            var bytes = ES3.Serialize(saveData, new ES3Settings(null, null)
            {
                prettyPrint = false,
            });
            // Serialization yields bytes, with pretty printing off. They are decoded as UTF-8 so
            // the save travels as a plain string in Data.
            string saveDataString = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);

            Request = new WCFUserDataRequest
            {
                Data = saveDataString,
                SaveId = saveData.SaveId
            };
            SetUpRequestCommonItems(Request);
        }

        protected override Result ProcessItem()
        {
            // LocalTime is set at send time, after the constructor's SetUpRequestCommonItems call,
            // so the request carries lastModifiedUtc whatever LocalTime held before.
            SetRequestLocalTime();
            Response = Request.SaveUserData();
            return new Result(Response);
        }

        private void SetRequestLocalTime()
        {
            Request.LocalTime = _lastModifiedTimestamp;
        }

        public override string ToString()
        {
            return GetType().Name;
        }
    }
}
