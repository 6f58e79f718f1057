using Core.Protobuf.Common;
using Mobile.Domain.Connection;

namespace Mobile.Connection.Connection.CId.Translators
{
    /// <summary>
    /// A successful result gives null, an unknown failure gives the default error, and an error
    /// response is translated.
    /// </summary>
    public abstract class ErrorTranslatorBase<TError> where TError : Error
    {
        /// <summary> Tries to get the <see cref="Error"/> object from the request result. </summary>
        public Error Translate(IResultWithResponse result)
        {
            if (result.Succeed)
            {
                return null;
            }

            if (!(result.Response is IErrorResponse errorResponse))
            {
                // don't know this error response type
                return CreateDefaultError();
            }

            return Translate(errorResponse);
        }

        protected abstract Error CreateDefaultError();

        protected abstract TError Translate(IErrorResponse errorResponse);

    }
}
