using General.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Form
{
    public class TextFormField : FormField
	{
		/// <summary>
		/// Background tint state for the field's targetGraphic. Resolved from the flags 
		/// by <see cref="ResolveTint"/>; priority is Error > RequiredEmpty > Normal.
		/// </summary>
		public enum FieldTint
		{
			Normal,
			RequiredEmpty,
			Error,
		}

		/// <summary>Resolves which tint applies given the current flags. Pure and static so it's testable.</summary>
		public static FieldTint ResolveTint (bool showingValidator, bool markedRequired, bool isEmpty)
		{
			if (showingValidator)
			{
				return FieldTint.Error;
			}

			return markedRequired && isEmpty ? FieldTint.RequiredEmpty : FieldTint.Normal;
		}
        
        private Color _originalFieldColor = Color.white;
		private Color _errorFieldColor = Color.red;
		private Color _requiredEmptyFieldColor = new Color(0.929f, 0.922f, 0.98f, 1f); // EDEBFA
		[SerializeField]
		private TMP_InputField _input;
		private bool _markRequiredWhileEmpty;
		private bool _showingValidator;

		public TMP_InputField Input => _input;

		public string Value
		{
			get => _input.text.Trim();
			
			set => _input.text = value;
		}

		public bool IsSelected
		{
			get => EventSystem.current.currentSelectedGameObject == _input.gameObject;
		}

		public bool Interactable
		{
			get => _input.interactable;
			set => _input.interactable = value;
		}

		protected override void Awake ()
		{
			base.Awake ();
			_input.asteriskChar = '•';
			// The current background color is captured as the Normal tint, so it must be set in
			// the scene before Awake runs.
			_originalFieldColor = _input.targetGraphic.color;
			// The error tint is red at half alpha; the fields above are only fallbacks if parsing
			// fails.
			if (ColorUtility.TryParseHtmlString ("#FF000080", out var errorColor))
			{
				_errorFieldColor = errorColor;
			}

			if (ColorUtility.TryParseHtmlString ("#EDEBFAFF", out var requiredEmptyColor))
			{
				_requiredEmptyFieldColor = requiredEmptyColor;
			}
		}

		/// <summary>
		/// Tints the background with the required-empty color while the field is required and still empty.
		/// Callers should re-evaluate this (and ultimately revalidate) whenever the field's
		/// emptiness changes via <see cref="OnValueChanged"/>.
		/// </summary>
		public void MarkRequiredWhileEmpty (bool mark)
		{
			_markRequiredWhileEmpty = mark;
			RefreshFieldColor ();
		}

		/// <summary>Recomputes the background tint from the flags. See <see cref="FieldTint"/>.</summary>
		private void RefreshFieldColor ()
		{
			var graphic = _input.targetGraphic;
			// Emptiness uses the trimmed Value, so whitespace-only input counts as empty.
			var isEmpty = string.IsNullOrEmpty (Value);
			switch (ResolveTint (_showingValidator, _markRequiredWhileEmpty, isEmpty))
			{
				case FieldTint.RequiredEmpty: graphic.color = _requiredEmptyFieldColor; break;
				case FieldTint.Error: graphic.color = _errorFieldColor; break;
				default: graphic.color = _originalFieldColor; break;
			}
		}

		protected override void Start ()
		{
			base.Start ();
			_input.onValueChanged.AddListener (OnChanged);
		}
		
		public void Select ()
		{
			_input.Select ();
		}

		public override void ShowValidator (string text = null)
		{
			base.ShowValidator (text);
			// Validation owns the field emphasis while errors are showing, so it wins over
			// the required-empty tint; clearing it later restores the stored flags.
			_showingValidator = true;
			RefreshFieldColor ();
		}

		public override void HideValidator ()
		{
			base.HideValidator ();
			_showingValidator = false;
			RefreshFieldColor ();
		}
		
		public override bool Validate ()
		{
			// Whitespace-only input fails a required field because Value is trimmed.
			if (IsRequired && string.IsNullOrEmpty (Value))
			{
				ShowValidator (FieldRequiredKey.GetLocalizedText ());
				return false;
			}
			
			return true;
		}
	}
}
