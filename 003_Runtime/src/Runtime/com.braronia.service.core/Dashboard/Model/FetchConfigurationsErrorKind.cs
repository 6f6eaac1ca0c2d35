/*
 * Reasons a configuration fetch can fail; numbering starts at 1, so 0 names none.
 */
namespace BraroNia.Services.Core
{
    public enum FetchConfigurationsErrorKind
    {
        InternalError = 1,
        NetworkNotReachable,
        JsonSerializationError,
        UnknownError
    }
}
