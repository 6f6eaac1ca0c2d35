/*
 * An exception type with no members, told apart only by its type.
 */
namespace BraroNia.Services.Accounts {
    using System;

    internal class AutoRenewRetryError : Exception {}
}
