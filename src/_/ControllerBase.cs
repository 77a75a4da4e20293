using Renrozo;
using Renrozo.Common.Utils.RuntimeBootstrapper;
using Renrozo.Core;

namespace 똜;

/// <summary>
/// The base of the controllers and view models (also named ControllerBase, AppController and
/// ViewModelBase): the account and plan they show, the engine settings, and the settings store.
/// </summary>
public class 뙨
{
    protected bool isNew = true;
    protected string accountName = string.Empty;
    protected string accountCode = string.Empty;
    protected PlanType plan = PlanType.Basico;
    protected DateTime? expirationDate;
    protected int licenseQuantity;

    protected static string DataFolder => PathUtils.DataFolder;

    public bool GetIsNew() => isNew;
    public string GetAccountName() => accountName;
    public string GetAccountCode() => accountCode;
    public PlanType GetPlan() => plan;
    public DateTime? GetExpirationDate() => expirationDate;
    public int GetLicenseQuantity() => licenseQuantity;

    public string GetEngineMode() => TextEngine.Mode;
    public void SetEngineMode(string mode) => TextEngine.Configure(mode);
    public void SetEngineOptions(EngineOptions? options) => TextEngine.Options = options;
    public bool GetUpperCase() => TextEngine.Options?.UpperCase ?? false;
    public int GetRangeMin() => TextEngine.Options?.RangeMin ?? 0;
    public int GetRangeMax() => TextEngine.Options?.RangeMax ?? 0;

    /// <summary>
    /// The engine mode the last change of the engine left.
    /// </summary>
    public string EngineStatus { get; private set; } = string.Empty;

    protected virtual void OnEngineEvent(string mode) => EngineStatus = mode;

    /// <summary>
    /// Writes one setting at once, so it is there at the next start.
    /// </summary>
    protected static void SaveSetting(string key, string value)
        => Task.Run(() => RuntimeConfigurationStore.SetPropertyAsync(key, value)).GetAwaiter().GetResult();

    public virtual Task<bool> SaveAsync() => Task.FromResult(false);

    public virtual Task<bool> LoadAsync() => Task.FromResult(false);

    /// <summary>
    /// Back to a new account with no plan.
    /// </summary>
    public virtual void Reset()
    {
        isNew = true;
        accountName = string.Empty;
        accountCode = string.Empty;
        plan = PlanType.Basico;
        expirationDate = null;
        licenseQuantity = 0;
    }
}
