/*
 * Builds an Error for a failed CId request whose response is an error response, keeping its
 * ErrorCode and taking the message text from ICIdErrorMessageTranslator.
 */
using Core.Container.Attributes;
using Core.Protobuf.Common;
using Mobile.Domain.Connection;

namespace Mobile.Connection.Connection.CId.Translators
{
    [Export(typeof(ICIdErrorTranslator))]
    public class CIdErrorTranslator : ErrorTranslatorBase<Error>, ICIdErrorTranslator
    {
        protected readonly ICIdErrorMessageTranslator ErrorMessageTranslator;

        public CIdErrorTranslator(ICIdErrorMessageTranslator errorMessageTranslator)
        {
            ErrorMessageTranslator = errorMessageTranslator;
        }

        /// <summary>
        /// The base Translate uses this when a failed result's response is not an IErrorResponse. A
        /// successful result yields null before either method runs.
        /// </summary>
        protected override Error CreateDefaultError()
        {
            return new CIdConnectionError();
        }

        protected override Error Translate(IErrorResponse errorResponse)
        {
            return new Error(errorResponse.ErrorCode, ErrorMessageTranslator.GetUserFriendlyMessage(errorResponse));
        }
    }
}
