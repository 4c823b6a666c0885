/*
 * Turns the per-field validation error codes of a create or edit user response into one log
 * suffix, skipping fields without errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;

namespace WCF.Commands
{
    public static class ValidationErrorLogFormatter
    {
        public static string Format(WCFCreateEditUserResponse response)
        {
            // A null response makes every array null, so the result is an empty string.
            return Format(("FirstName", response?.FirstNameErrors),
                ("LastName", response?.LastNameErrors),
                ("InternalId", response?.InternalIdErrors),
                ("AssessmentFrequency", response?.AssessmentFrequencyErrors),
                ("Email", response?.EmailErrors),
                ("TimeZone", response?.TimeZoneErrors),
                ("UserLanguage", response?.UserLanguageErrors),
                ("BirthDate", response?.BirthDateErrors));
        }

        public static string Format(params (string field, FormValidationErrorCodes[] errors)[] fields)
        {
            List<string> fieldErrors = fields.Where(field => field.errors != null && field.errors.Length > 0).Select((field => $"{field.field}:{string.Join("/", field.errors)}")).ToList();
            // Example: FirstName with codes A and B plus Email with C gives " | FirstName:A/B,
            // Email:C"; with no errors it returns an empty string, so the result can be appended
            // to a message as is.
            return fieldErrors.Count != 0 ? " | " + string.Join(", ", fieldErrors) : string.Empty;
        }
    }
}
