using System.Runtime.Serialization;

namespace OBTENEX.Portal.Lib
{
    /// <summary>
    /// Validation error codes to be used on Portal
    /// to return validation of form.
    /// </summary>
    [DataContract]
    public enum FormValidationErrorCodes
    {
        /// <summary>
        /// No error were found.
        /// </summary>
        [EnumMember]
        None = 0,
        
        /// <summary>
        /// Field must have value
        /// </summary>
        [EnumMember]
        FieldRequired,
        
        /// <summary>
        /// Field must have more characters
        /// </summary>
        [EnumMember]
        TooShort,
        
        /// <summary>
        /// Field must have less characters
        /// </summary>
        [EnumMember]
        TooLong,
        
        /// <summary>
        /// Email must be unique
        /// </summary>
        [EnumMember]
        EmailInUse,
        
        /// <summary>
        /// Email was entered in the wrong format
        /// </summary>
        [EnumMember]
        WrongEmailFormat,
        
        /// <summary>
        /// Password and password confirmation are different
        /// </summary>
        [EnumMember]
        ConfirmationDoesntMatch,

        /// <summary>
        /// Field input value is not allowed
        /// </summary>
        [EnumMember]
        InvalidInput,
        
        /// <summary>
        /// The username or email used for the login already exists
        /// in the login table
        /// </summary>
        [EnumMember]
        AlreadyExists,
        
        /// <summary>
        /// The email used for the entity exists in the login table
        /// some operation does not allow an email to exists in the login table
        /// </summary>
        [EnumMember]
        AlreadyExistsWithoutLogin,
    }
}
