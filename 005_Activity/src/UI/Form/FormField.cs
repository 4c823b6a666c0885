/*
 * The base for form inputs. It owns an optional validator text and the change path. Subclasses
 * route their input events to OnChanged, which revalidates, hides the validator when validation
 * passes, then raises OnValueChanged. When _collapseValidatorWhenEmpty is set, the validator
 * object is only active while it shows text. Otherwise it stays active with empty text.
 */
using System;
using General;
using OBTENEX.Portal.Lib;
using UnityEngine;

namespace UI.Form
{
	public abstract class FormField : ValvotixMonoBehaviour
	{
		[SerializeField]
		private bool _required;
		[SerializeField]
		protected TMPro.TMP_Text Validator;
		[SerializeField]
		private bool _collapseValidatorWhenEmpty;
		
		protected const string FieldRequiredKey = "Login/Warnings/FieldRequired";

		public bool IsRequired
		{
			get { return _required; }
			set { _required = value; }
		}
		
		protected override void Start ()
		{
			base.Start ();

			// A non-collapsing validator is made active once here so later HideValidator calls
			// only clear its text.
			if (Validator && !_collapseValidatorWhenEmpty)
			{
				Validator.gameObject.SetActive (true);
			}

			HideValidator();
		}

		public abstract bool Validate ();

		public virtual void ShowValidator (string text = null)
		{
			// Null or empty text does nothing, so any earlier message stays visible.
			if (!Validator || String.IsNullOrEmpty (text))
			{
				return;
			}

			if (!Validator.gameObject.activeSelf)
			{
				Validator.gameObject.SetActive (true);
			}

			Validator.text = text;
		}

		public virtual void HideValidator ()
		{
			if (!Validator)
			{
				return;
			}

			if (_collapseValidatorWhenEmpty)
			{
				Validator.gameObject.SetActive (false);
			}

			Validator.text = "";
		}

		public void ShowValidationErrors (FormValidationErrorCodes[] errors, string[] errorMessages)
		{
			if (errors != null && errors.Length > 0)
			{
				// Only the first message is shown; errors with no messages show "Error".
				var text = errorMessages != null && errorMessages.Length > 0 ? errorMessages[0] : "Error";
				ShowValidator (text);
			}
			else
			{
				HideValidator ();
			}
		}

		protected void OnChanged (string arg)
		{
			OnChanged ();
		}

		protected void OnChanged (bool arg)
		{
			OnChanged ();
		}

		private void OnChanged ()
		{
			// A failed validation leaves the validator as it is; whether a message appears is up
			// to the subclass's Validate.
			if (Validate ())
			{
				HideValidator ();
			}

			// The event has no default handler, hence the null-conditional call.
			OnValueChanged?.Invoke ();
		}

		public event Action OnValueChanged;
	}
}
