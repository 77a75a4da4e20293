namespace Renrozo.UI.Services;

/// <summary>
/// The message handler of the SIAE portal client; it sends each request as it is.
/// </summary>
public class MockTokenHandler : DelegatingHandler
{
    public MockTokenHandler() : base(new HttpClientHandler())
    {
    }
}
