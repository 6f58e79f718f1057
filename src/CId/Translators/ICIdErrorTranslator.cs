using Core.Protobuf.Common;
using Mobile.Domain.Connection;

namespace Mobile.Connection.Connection.CId.Translators;

/// <summary> Turns a request result into the error shown to the user, or null when it succeeded. </summary>
public interface ICIdErrorTranslator
{
    Error Translate(IResultWithResponse result);
}
