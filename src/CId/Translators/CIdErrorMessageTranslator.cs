/*
 * Turns a CId error response into a message for the user. Known error codes map to localized
 * strings, and any other code falls back to the response's own Description.
 */
using System.Collections.Generic;
using Core.Container.Attributes;
using Core.Protobuf.Common;
using Core.Tools.Extensions;
using Mobile.LocalizedStrings;

namespace Mobile.Connection.Connection.CId.Translators
{
    /// <inheritdoc cref="ICIdErrorMessageTranslator" />
    [Export(typeof(ICIdErrorMessageTranslator))]
    public class CIdErrorMessageTranslator : ICIdErrorMessageTranslator
    {
        // Lazy error mappings load
        private Dictionary<string, string> _errorMappings;

        /// <summary>
        /// The dictionary is built on first access and then kept, so the localized string values
        /// are read once at that point and reused on later calls. Two codes, CH_CTID_AUTH_FAILURE
        /// and CH_CTID_NOT_FOUND, share one message.
        /// </summary>
        private Dictionary<string, string> ErrorMappings => _errorMappings ?? (_errorMappings = new Dictionary<string, string>
        {
            {"CH_EMAIL_INVALID", MobileStrings.HubErrorMessageTranslator_InvalidEmailAddress},
            {"CH_EMAIL_ALREADY_EXISTS", MobileStrings.HubErrorMessageTranslator_EmailAlreadyExists},
            {"CH_NICKNAME_INVALID", MobileStrings.HubErrorMessageTranslator_InvalidCtid},
            {"CH_NICKNAME_ALREADY_EXISTS", MobileStrings.HubErrorMessageTranslator_UsernameIsAlreadyTaken},
            {"CH_PASSWORD_INVALID", MobileStrings.HubErrorMessageTranslator_InvalidPassword},
            {"CH_CTID_AUTH_FAILURE", MobileStrings.HubErrorMessageTranslator_InvalidCtidOrPassword},
            {"CH_CTID_NOT_FOUND", MobileStrings.HubErrorMessageTranslator_InvalidCtidOrPassword},
            {"CH_CTID_NOT_CONFIRMED", MobileStrings.HubErrorMessageTranslator_CtidIsNotConfirmed},
        });

        public string GetUserFriendlyMessage(IErrorResponse errorResponse)
        {
            // Example: ErrorCode CH_NICKNAME_ALREADY_EXISTS gives the username-taken string, while
            // an unmapped code returns Description unchanged.
            return ErrorMappings.GetItemOrDefault(errorResponse.ErrorCode, errorResponse.Description);
        }
    }
}
