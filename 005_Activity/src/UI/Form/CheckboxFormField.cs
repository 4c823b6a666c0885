/*
 * A form field backed by a Toggle that is always valid; toggling goes through FormField.OnChanged,
 * which clears the validator and raises OnValueChanged.
 */
using General.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Form
{
	[ExecuteInEditMode]
	public class CheckboxFormField : FormField
	{
		public bool Value => Checked;
		
		public bool Checked
		{
			get => _toggle.isOn;
			
			set => _toggle.isOn = value;
		}

		[SerializeField] 
		private Toggle _toggle;

		protected override void Start ()
		{
			base.Start ();
			_toggle.onValueChanged.AddListener (OnChanged);
		}

		public override bool Validate ()
		{
			return true;
		}
	}
}
