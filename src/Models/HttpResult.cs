using System.Net;

namespace Models;

/// <summary>
/// The status and body of one HTTP call.
/// </summary>
public class HttpResult
{
    public HttpStatusCode Status;
    public string? Body;

    public HttpStatusCode StatusCode => Status;
    public string? Content => Body;
}
