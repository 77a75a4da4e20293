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
