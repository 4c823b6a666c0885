/*
 * Fetches the patients matching one filter and logs the outcome against the logged-in user's ID.
 * The response itself is only wrapped in a Result.
 */
using OBTENEX.Portal.Contract.WCFModels;
using UnityEngine;
namespace WCF.Commands
{
    /// <summary>
    /// Command which sends a request to get a list of patients per filter, does not process response
    /// </summary>
    public class GetUserListCommand : WebCommand<WCFUserListRequest, WCFUserListResponse>
    {
        public GetUserListCommand(WCFUserListRequest.UserListFilterBy filter)
        {
            Request = new WCFUserListRequest
            {
                FilterBy = filter
            };
            SetUpRequestCommonItems(Request);
        }

        protected override Result ProcessItem()
        {
            Response = Request.GetUserList();

            if (Response is { Success: true })
            {
                // Both log lines read GlobalBehaviours.Global.UserSettings.LoggedInUser, so a
                // logged-in user must be set before ProcessItem runs. On success the log also
                // shows UserList.Length.
                Debug.Log($"Got Patient list for: {GlobalBehaviours.Global.UserSettings.LoggedInUser.ID} amount: {Response.UserList.Length}");
            }
            else
            {
                Debug.LogError($"Get user list failed for {GlobalBehaviours.Global.UserSettings.LoggedInUser.ID}");
            }
            
            return new Result(Response);
        }

        public override string ToString()
        {
            return $"User List Filter: {Request.FilterBy}";
        }
    }
}
