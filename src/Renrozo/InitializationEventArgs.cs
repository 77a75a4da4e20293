/*
 * Enums for UI dispatch priority, subscription kind, login outcome and saved-credential state,
 * numbered from zero in declaration order.
 */
namespace Renrozo;
#region UIDispatching

public enum UiDispatchPriority
{
    Low,
    Normal,
    High,
    Immediate
}

public enum TipoAbbonamento
{
    Nessuna,
    ProvaGratuita,
    AbbonamentoLive,
    AbbonamentoNoLive,
    AbbonamentoLocale
}
#endregion
#region Login
public enum LoginResult
{
    Success,
    InvalidCredentials,
    Error
}



public enum CredentialsState
{
    Missing,
    Saved,
    Invalid
}
#endregion
