using System.Net;

namespace 뙍;

/// <summary>
/// The status and body of one HTTP call (HttpResult).
/// </summary>
public class 뙧
{
    public HttpStatusCode ds기;
    public string? ds정;

    public HttpStatusCode StatusCode => ds기;
    public string? Content => ds정;
}
