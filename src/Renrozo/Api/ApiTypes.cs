namespace Renrozo.Api;

/// <summary>
/// One server of the backend.
/// </summary>
public class ServerEndpoint(string url)
{
    public string Url { get; } = url;
    public Uri Uri { get; } = new(url);
}

/// <summary>
/// The account is banned, until the given time (DateTime.MaxValue: for ever).
/// </summary>
public class BanEventArgs : EventArgs
{
    public string Message { get; set; } = string.Empty;
    public DateTime Until { get; set; }
}

/// <summary>
/// What kind of content a recognition or a search is for.
/// </summary>
public enum ContentKind
{
    Live,
    FileSample,
    MixSample,
    Metadata,
    Brano,
}

// Bodies of backend calls that no part of the program makes yet.
public class ItemDraft { }
public class ItemChanges { }
public class ItemContent { }
public class ItemCheck { }
public class MessageRequest { }
public class AccountRequest
{
    public string? Email { get; set; }
    public string? Password { get; set; }
}
