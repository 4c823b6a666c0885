/*
 * Opens the platform mail client when the wired button is clicked, addressed to the branded
 * support string, with a subject naming the running product.
 */
using Branding;
using General;
using General.Debugging;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace GlobalBehaviours
{
    public class EmailButton : ValvotixMonoBehaviour
    {
		[SerializeField] private Button _button;
		[SerializeField] private BrandedString _emailReference;

		protected override void Awake()
		{
			base.Awake();
			_button.onClick.AddListener(SendEmail);
		}

		private void SendEmail()
		{
			string email = _emailReference.GetString();
			string subject = MyEscapeURL($"Support for {Application.productName}");
			string body = MyEscapeURL(
				"");
			Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
		}
		
		/// <summary>
		/// EscapeURL encodes spaces as '+', which is form encoding; replacing them with %20 keeps
		/// spaces as spaces in the mailto query.
		/// </summary>
		private static string MyEscapeURL(string url)
		{
			return UnityWebRequest.EscapeURL(url).Replace("+","%20");
		}
	}
}
