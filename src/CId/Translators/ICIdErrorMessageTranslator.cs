/*
 * Maps an error response to the message text meant for the user.
 */
using Core.Protobuf.Common;

namespace Mobile.Connection.Connection.CId.Translators;

public interface ICIdErrorMessageTranslator
{
    string GetUserFriendlyMessage(IErrorResponse errorResponse);
}
