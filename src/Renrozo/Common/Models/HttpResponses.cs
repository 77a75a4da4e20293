/*
 * Response shapes for token refresh and release checks; an unset StatusCode stays at the enum's
 * zero value.
 */
using System.Net;
using Renrozo.Common.Utils;

namespace Renrozo.Common.Models;

public class RefreshTokenResponse
{
    public string? Message { get; set; }
    public HttpStatusCode StatusCode { get; set; }
}

public class CheckForNewReleaseResponse
{
    public DateTime PublishedAt { get; set; }
    public string? TagName { get; set; }
}
