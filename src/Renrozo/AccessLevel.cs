namespace Renrozo;

/// <summary>
/// What the account may use: everything, a trial, or the restricted set.
/// </summary>
public enum AccessLevel
{
    Restricted,
    Trial,
    Full,
}

/// <summary>
/// The plans of an account.
/// </summary>
public enum PlanType
{
    Basico,
    ProvaGratuita,
    Pro,
    Premium,
    Servidor,
}

/// <summary>
/// One item of the settings view model's conversion list.
/// </summary>
public class ConversionItem
{
}

/// <summary>
/// The plan of a subscription (also named 뙍.똚): the kinds of TipoAbbonamento, in the same order,
/// then the paid tiers.
/// </summary>
public enum SubscriptionType
{
    None,
    ProvaGratuita,
    AbbonamentoLive,
    AbbonamentoNoLive,
    AbbonamentoLocale,
    Plus,
    Advanced,
}
