/*
 * Holds a user's profile, permissions and settings, built from a portal user record or edited in
 * place. Name, email, gender and birthdate live in plain fields that are kept out of ES3 saving.
 * ES3 saves string properties instead: their getters encrypt the plain field and their setters
 * decrypt back into it, logging any decryption failure. Most settable properties raise
 * UserInfoChangedEvent after storing. UserConvertor adds extension methods that wrap the record
 * constructor for single records and arrays.
 */
using System;
using General.Globals;
using JetBrains.Annotations;
using OBTENEX.Portal.Lib;

namespace General.Configuration
{
	[System.Serializable]
	public class User
	{
		
		
		/// <summary>
		/// A single static helper, shared by every instance, does all encryption and decryption.
		/// </summary>
		private static readonly General.Encryption.IEncryptionHelper.IEncryptionHelper EncryptionHelper = General.Encryption.EncryptionHelperFactory.CreateEncryptionHelper();
		/// <summary>
		/// The parameterless constructor sets ID to this value, so HasValidID stays false until a
		/// real ID is assigned.
		/// </summary>
		public const int InvalidId = -1;
		[ES3NonSerializable] [UsedImplicitly] private string _emailField;
		

		[ES3NonSerializable] [UnityEngine.SerializeField] [UsedImplicitly]
		private GenderV2? _genderField;

		[ES3NonSerializable] [UnityEngine.SerializeField] [UsedImplicitly]
		private DateTime? _birthdateField;

		[ES3Serializable]
		private string _FirstNameEncrypted
		{
			// The getter encrypts the current plain field on every read; the stored
			// _firstNameEncrypted plays no part in it.
			get { return EncryptionHelper.Encrypt(_firstNameField); }
			set
			{
				_firstNameEncrypted = value;
				// If decryption throws, the error is logged and the plain field keeps its previous
				// value ("" on a new instance).
				try { _firstNameField = EncryptionHelper.Decrypt(value); }
				catch (Exception exception) { UnityEngine.Debug.LogError("Could not Decrypt: " + value + "Exception: " + exception); }
			}
		}

		[ES3Serializable]
		private string _LastNameEncrypted
		{
			get { return EncryptionHelper.Encrypt(_lastNameField); }
			set
			{
				_lastNamedEncrypted = value;
				try { _lastNameField = EncryptionHelper.Decrypt(value); }
				catch (Exception exception) { UnityEngine.Debug.LogError("Could not Decrypt: " + value + "Exception: " + exception); }
			}
		}
		
		[ES3NonSerializable] private string _emailEncrypted = "";
		[ES3Serializable]
		private string _EmailEncrypted
		{
			get
			{
				// A null email is encrypted as an empty string.
				return EncryptionHelper.Encrypt(_emailField ?? string.Empty);
			}
			set
			{
				_emailEncrypted = value;
				try { _emailField = EncryptionHelper.Decrypt(value); }
				catch (Exception exception) { UnityEngine.Debug.LogError("Could not Decrypt: " + value + "Exception: " + exception); }
			}
		}
		[ES3Serializable]  
		private string _GenderEncrypted
		{
			get
			{
				// The gender's enum name is encrypted, or an empty string when no gender is set.
				return EncryptionHelper.Encrypt(_genderField.HasValue ? _genderField.ToString() :  string.Empty);
			}
			set
			{
				GenderV2 gender;
				// The raw incoming text is also tried as a gender name, ignoring case, and kept in
				// _genderEncrypted if it parses.
				if (Enum.TryParse(value, true, out gender))
				{
					_genderEncrypted = gender;
				}
				try
				{
					string decryptedGenderString = EncryptionHelper.Decrypt(value);
					// Empty decrypted text means no gender was saved, so the field keeps its value
					// (null on a new instance).
					if (decryptedGenderString == string.Empty || decryptedGenderString.Length == 0) return;
					// This parse is case-sensitive, unlike the one on the raw value above.
					if (Enum.TryParse(decryptedGenderString, out gender))
						_genderField = gender;
				}
				catch (Exception exception) { UnityEngine.Debug.LogError("Could not Decrypt: " + value + "Exception: " + exception); }
			}
		}
		
		[ES3Serializable]  
		private string _BirthdateEncrypted
		{
			get
			{
				// DateTime.ToString and TryParse both use the current culture, so this round trip
				// relies on the same culture settings at save and at load.
				return EncryptionHelper.Encrypt(_birthdateField.HasValue ? _birthdateField.ToString() : string.Empty);
			}
			set
			{
				DateTime birthdate;
				if (DateTime.TryParse(value, out birthdate))
				{
					_birthdateEncrypted = birthdate;
				}
				try
				{
					string decryptedBirthdateString = EncryptionHelper.Decrypt(value);
					if (decryptedBirthdateString == string.Empty || decryptedBirthdateString.Length == 0) return;
					if (DateTime.TryParse(decryptedBirthdateString, out birthdate))
						_birthdateField= birthdate;
				}
				catch (Exception exception) { UnityEngine.Debug.LogError("Could not Decrypt: " + value + "Exception: " + exception); }
			}
		}
		[ES3NonSerializable] private GenderV2? _genderEncrypted ;
		[ES3NonSerializable] private DateTime? _birthdateEncrypted ;
		

		#region COOKIE SERIALIZATION
		[UnityEngine.SerializeField] [UsedImplicitly] private string _initialAuthCookieField;
		#endregion

		[ES3NonSerializable] [UnityEngine.SerializeField] [UsedImplicitly] private string _firstNameField = "";
		[ES3NonSerializable] [UnityEngine.SerializeField] [UsedImplicitly] private string _lastNameField = "";
		[ES3NonSerializable] private string _firstNameEncrypted = "";
		[ES3NonSerializable] private string _lastNamedEncrypted = "";

		[UnityEngine.SerializeField] [UsedImplicitly] private Localization.Language _language;
		[UnityEngine.SerializeField] [UsedImplicitly] private int _idField;
		[UnityEngine.SerializeField] [UsedImplicitly] private string _internalIdField;
		[UnityEngine.SerializeField] [UsedImplicitly] private UserType _typeField;
		[UnityEngine.SerializeField] [UsedImplicitly] private bool _agreedToTermsofService;
		[UnityEngine.SerializeField] [UsedImplicitly] private bool _isRegistrationComplete;
		/// <summary>
		/// Sets the invalid ID sentinel and English. Fields with initializers keep those values.
		/// </summary>
		public User()
		{
			_idField = InvalidId;
			_language = Localization.Language.English;
		}

		[UnityEngine.SerializeField]
		private AssessmentFrequency _assessmentFrequency;

		[UnityEngine.SerializeField]
		private bool _initialAssessmentRequired;

		[UnityEngine.SerializeField]
		private Globals.Side _playingSide = Globals.Side.Both;

		[UnityEngine.SerializeField]
		private Globals.RangeOfMotionContainer _rangeOfMotion = new Globals.RangeOfMotionContainer();

		[UnityEngine.SerializeField]
		private Globals.SimpleStance _stance;

		[UnityEngine.SerializeField]
		private string _timeZone;

		[UnityEngine.SerializeField] 
		private bool _canEnableIndependentAccess;

		[UnityEngine.SerializeField]
		private bool _hasCredentials;

		[UnityEngine.SerializeField]
		private bool _canDisableIndependentAccess;

		[UnityEngine.SerializeField]
		private bool _canEditCredentials;

		[UnityEngine.SerializeField]
		private LoginMode _loginMode;

		[UnityEngine.SerializeField] private bool _canResendInvite;

		[UnityEngine.SerializeField]
		private bool _canDeactivateUserAccount;

		[UnityEngine.SerializeField] private bool _canReactivateAccount;

		[UnityEngine.SerializeField] private bool _canDeleteAccount;

		[UnityEngine.SerializeField] private DateTime _startDate;
		
		[UnityEngine.SerializeField] private DateTime _lastAppleReviewRequest;

		[UnityEngine.SerializeField]
		private DateTime _lastUserDataSyncUtc;

		[UnityEngine.SerializeField] private string _userDataSaveId;

		[UnityEngine.SerializeField] private DiscountCode _appliedDiscountCode;

		[UnityEngine.SerializeField] private bool _gettingStartedShown;

		[UnityEngine.SerializeField] private bool _aiFeaturesEnabled;

		/// <summary>
		/// Not marked SerializeField, so Unity does not serialize it; it defaults to TextAndVoice
		/// unless the record constructor sets it.
		/// </summary>
		private AIFeaturePreference _aiFeaturePreference = AIFeaturePreference.TextAndVoice;

		#region Events
		/// <summary>
		/// Starts with an empty handler, so Invoke needs no null check even when nothing has
		/// subscribed.
		/// </summary>
		public event Action UserInfoChangedEvent = () => { };
		#endregion
		
		public User(OBTENEX.Portal.Contract.WCFModels.WCFUser wcf)
		{
			if (wcf == null)
			{
				// This constructor does not set InvalidId, so a null record leaves ID at 0 and the
				// other fields at their initializers.
				return;
			}

			// Only "FR", in any letter case, selects French; any other value, including null,
			// gives English.
			_language = string.Equals(wcf.Language, "FR", StringComparison.OrdinalIgnoreCase) ?
				Localization.Language.French :
				Localization.Language.English;
			_initialAuthCookieField = wcf.AuthCookie;
			_idField = wcf.Id;
			_internalIdField = wcf.InternalId;
			// Clinician is passed as the fallback type for the conversion.
			_typeField = General.Utilities.ConvertNoThrow.ToEnum(wcf.Type, UserType.Clinician);
			_firstNameField = wcf.FirstName;
			_lastNameField = wcf.LastName;
			_agreedToTermsofService = wcf.AgreedToTermsOfService;
			_isRegistrationComplete = wcf.IsRegistrationComplete;
			_emailField = wcf.Email;
			_assessmentFrequency = wcf.AssessmentFrequency.ToUnity();
			_timeZone = wcf.TimeZone;
			// Gender values outside the three listed throw ArgumentOutOfRangeException, which
			// aborts the whole construction.
			_genderField = wcf.Gender switch
			{
				OBTENEX.Portal.Lib.Gender.Male => GenderV2.Male,
				OBTENEX.Portal.Lib.Gender.Female => GenderV2.Female,
				OBTENEX.Portal.Lib.Gender.Other => GenderV2.Other,
				null => null,
				_ => throw new ArgumentOutOfRangeException()
			};
			
			// A missing birthdate leaves the field null; otherwise it is stored in UTC.
			if (wcf.Birthdate != null)
			{
				_birthdateField = wcf.Birthdate.Value.ToUniversalTime();
			}
		
			_canEnableIndependentAccess = wcf.CanEnableIndependentAccess;

			_hasCredentials = wcf.HasCredentials;
			_canDisableIndependentAccess = wcf.CanDisableIndependentAccess;
			_canEditCredentials = wcf.CanEditCredentials;
			_loginMode = wcf.LoginMode;
			_canResendInvite = wcf.CanResendInvite;
			_canDeactivateUserAccount = wcf.CanDeactivateUserAccount;
			_canReactivateAccount = wcf.CanReactivateAccount;
			_canDeleteAccount = wcf.CanDeleteAccount;
			_initialAssessmentRequired = wcf.InitialAssessmentRequired;
			_playingSide = wcf.PlayingSide.ToUnity();
			_rangeOfMotion.Left = wcf.RangeOfMotionLeft.ToUnity();
			_rangeOfMotion.Right = wcf.RangeOfMotionRight.ToUnity();
			_stance = wcf.Stance.ToUnity();
			_startDate = wcf.StartDate;
			// A null review date becomes default(DateTime), i.e. DateTime.MinValue.
			_lastAppleReviewRequest = wcf.LastAppleReviewRequest ?? new DateTime();
			_lastUserDataSyncUtc = wcf.LastUserDataSync.ToUniversalTime();
			_userDataSaveId = wcf.LastUserDataSyncSaveId;
			_appliedDiscountCode = wcf.AppliedDiscountCode;
			_gettingStartedShown = wcf.GettingStartedShown;
			_aiFeaturesEnabled = wcf.AIFeaturesEnabled;
			_aiFeaturePreference = wcf.AIFeaturePreference;
		}

		/// <summary>
		/// Only checks for a non-empty string; the email format is not checked.
		/// </summary>
		public bool HasValidEmail => !string.IsNullOrEmpty(Email);
		public bool HasValidID => ID != InvalidId;
		/// <summary>
		/// Example: with ID -1 and an empty email this is false; either a non-empty email or any ID
		/// other than -1 makes it true.
		/// </summary>
		public bool HasDataNecessaryForSaving => HasValidEmail || HasValidID;
		/// <summary>
		/// A null part leaves only the space; for example, a null last name yields "Ann ".
		/// </summary>
		public string FullName => FirstName + " " + LastName;
		/// <summary>
		/// These setters raise the change event even when the new value equals the old one.
		/// </summary>
		public string FirstName { get => _firstNameField; set { _firstNameField = value; UserInfoChangedEvent.Invoke(); } }

		public string LastName { get => _lastNameField; set { _lastNameField = value; UserInfoChangedEvent.Invoke(); } }

		public string Email { get => _emailField; set { _emailField = value; UserInfoChangedEvent.Invoke(); }  }
		public GenderV2? Gender { get => _genderField; set { _genderField = value; UserInfoChangedEvent.Invoke(); } }
		public DateTime? Birthdate { get => _birthdateField; set { _birthdateField = value; UserInfoChangedEvent.Invoke(); } }

		public string InitialAuthCookie { get => _initialAuthCookieField; set { _initialAuthCookieField = value; UserInfoChangedEvent.Invoke(); }  }

		public int ID { get => _idField; set { _idField = value; UserInfoChangedEvent.Invoke(); }  }
#pragma warning disable CS0108
		public string InternalID { get => _internalIdField; set { _internalIdField = value;  UserInfoChangedEvent.Invoke(); }  }
#pragma warning restore CS0108
		/// <summary>
		/// Under the BraleRix brand the language always reads as English, whatever is stored; the
		/// setter still stores the value.
		/// </summary>
		public Localization.Language Language { get => Debugging.DebugUtils.Brand == Branding.Brand.BraleRix ? Localization.Language.English : _language; set { _language = value; UserInfoChangedEvent.Invoke(); }  }
		public UserType Type { get => _typeField; set { _typeField = value;  UserInfoChangedEvent.Invoke(); }  }
		public bool AgreedToTermsOfService { get => _agreedToTermsofService; set { _agreedToTermsofService = value; UserInfoChangedEvent.Invoke(); } }
		public bool IsRegistrationComplete { get => _isRegistrationComplete; set { _isRegistrationComplete = value; UserInfoChangedEvent.Invoke(); } }

		/// <summary>
		/// Read-only here; only the record constructor and EditUser change it.
		/// </summary>
		public AssessmentFrequency AssessmentFrequency => _assessmentFrequency;
		public bool InitialAssessmentRequired => _initialAssessmentRequired;

		public Globals.SimpleStance SavedStance
		{
			get => _stance;
			set { _stance = value; UserInfoChangedEvent.Invoke(); }
		}


		public Globals.Side SavedPlayingSide
		{
			get => _playingSide;
			set { _playingSide = value; UserInfoChangedEvent.Invoke(); }
		}

		public Globals.RangeOfMotionContainer SavedRoM
		{
			get => _rangeOfMotion;
			set { _rangeOfMotion = value; UserInfoChangedEvent.Invoke(); }
		} 

		public string TimeZone => _timeZone;
		public bool CanEnableIndependentAccess => _canEnableIndependentAccess;
		public bool HasCredentials => _hasCredentials;
		public bool CanDisableIndependentAccess => _canDisableIndependentAccess;

		public bool CanEditCredentials => _canEditCredentials;

		public LoginMode LoginMode => _loginMode;

		public bool CanResendInvite => _canResendInvite;

		public bool CanDeactivateUserAccount => _canDeactivateUserAccount;

		public bool CanReactivateAccount => _canReactivateAccount;

		public bool CanDeleteAccount => _canDeleteAccount;

		public DateTime StartDate => _startDate;

		public DateTime LastAppleReviewRequest => _lastAppleReviewRequest;

		public DateTime LastUserDataSyncUtc => _lastUserDataSyncUtc;

		public string UserDataSaveId => _userDataSaveId;

		public DiscountCode AppliedDiscountCode
		{
			get => _appliedDiscountCode;
			set { _appliedDiscountCode = value; UserInfoChangedEvent.Invoke();}
		}
		
		public bool HasDiscountPromoCode => AppliedDiscountCode != DiscountCode.None;
		public bool GettingStartedShown => _gettingStartedShown;
		
		public bool AIFeaturesEnabled => _aiFeaturesEnabled;

		/// <summary>
		/// Unlike the other setters, this one does not raise UserInfoChangedEvent.
		/// </summary>
		public AIFeaturePreference AIFeaturePreference
		{
			get { return _aiFeaturePreference; }
			set { _aiFeaturePreference = value; }
		}
		
		public OBTENEX.Portal.Contract.WCFModels.WCFUser ToWCF()
		{
			throw new NotImplementedException(
                "User class is not 1-to-1 with WCFUser at the moment, it would need to be in order for this conversion to be accurate");
		}
		
		public override string ToString()
		{
			return $"{FirstName} {LastName} {Email} {ID} {InternalID} {Type} TOS: {AgreedToTermsOfService}";
		}

		/// <summary>
		/// Assigns fields directly rather than through the property setters, so the change event
		/// fires only once, at the end.
		/// </summary>
		public void EditUser(WCF.Commands.EditUserParams editUserParams)
		{
			_firstNameField = editUserParams.FirstName;
			_lastNameField = editUserParams.LastName;
			_emailField = editUserParams.Email;

			this._birthdateField = editUserParams.DateOfBirth;
			this._genderField = editUserParams.Gender;
			// Explicit casts carry the numeric value across, so both enum types must share
			// numbering.
			this._language = (Localization.Language)editUserParams.Language;
			this._stance = editUserParams.Stance;
			this._assessmentFrequency = (AssessmentFrequency)editUserParams.AssessmentFrequency;
			this._timeZone = editUserParams.TimeZone;
			this._initialAssessmentRequired = editUserParams.InitialAssessmentRequired;
 
			UserInfoChangedEvent.Invoke();
		}
	}

	public static class UserConvertor
	{
		public static User ConvertToUser(this OBTENEX.Portal.Contract.WCFModels.WCFUser user)
		{
			return new User(user);
		}

		/// <summary>
		/// A null element yields a User with default fields, through the constructor's null check;
		/// a null array throws NullReferenceException on Length.
		/// </summary>
		public static User[] ConvertToUsers(this OBTENEX.Portal.Contract.WCFModels.WCFUser[] users)
		{
			User[] newUsers = new User[users.Length];
			for (int i = 0; i < users.Length; i++)
			{
				newUsers[i] = ConvertToUser(users[i]);
			}

			return newUsers;
		}
	}
}
