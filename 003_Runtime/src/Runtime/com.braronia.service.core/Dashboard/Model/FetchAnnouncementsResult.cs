/*
 * Internal result: a list of announcement models, or a Failure with a FetchAnnouncementsErrorKind.
 */
using BraroNia.Announcement.V1;

namespace BraroNia.Services.Core
{
    internal class FetchAnnouncementsResult : Result<System.Collections.Generic.List<AnnouncementOpenAPIModel>, Failure<FetchAnnouncementsErrorKind>>
    {
    }
}
