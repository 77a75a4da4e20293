using System.Net;

namespace Models;

/// <summary>
/// The status and body of one HTTP call (HttpResult).
/// </summary>
public class HttpResult
{
    public HttpStatusCode ds기;
    public string? ds정;

    public HttpStatusCode StatusCode => ds기;
    public string? Content => ds정;
}
