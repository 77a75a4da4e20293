/*
 * Holds the user's conversion settings and licence-derived access level, and persists them through
 * SettingsStore. InitializeAsync creates the data folder, subscribes to TextEngine events,
 * migrates the database, loads stored settings and then makes sure the output folder exists. Most
 * setters write their value at once with SaveSetting. SaveAsync writes a batch of settings in one
 * call, and LoadAsync reads them back straight into the fields. The engine mode and its options
 * round-trip with the settings and are pushed into TextEngine at the end of every load.
 */
using Renrozo.Controllers;
using Renrozo.Core;
using AcoustID;
using Avalonia.Input;
using ReactiveUI;

namespace Renrozo;

public class RenrozoViewModel : global::Views.ControllerBase
{
    /// <summary>
    /// Computed once when the type is initialized: the user's Documents folder followed by three
    /// nested segments from a.xt, joined with the platform separator. It serves as the initial
    /// outputFolder and as the fallback when a stored folder no longer exists.
    /// </summary>
    public static readonly string DefaultOutputFolder = Environment.GetFolderPath(
        Environment.SpecialFolder.MyDocuments)
        + Path.DirectorySeparatorChar + a.xt.똻()
        + Path.DirectorySeparatorChar + a.xt.뙉똩()
        + Path.DirectorySeparatorChar + a.xt.뙉뗽();

    public async Task InitializeAsync()
    {
        Directory.CreateDirectory(DataFolder);
        // Subscribed before LoadAsync, so OnEngineEvent is already attached when LoadAsync calls
        // TextEngine.Configure.
        TextEngine.Subscribe(OnEngineEvent);

        // A failure in migration or loading is swallowed; fields keep whatever values they held
        // when it failed, and the folder step below still runs.
        try
        {
            await DatabaseMigrator.MigrateAsync().ConfigureAwait(false);

            await LoadAsync();
        }
        catch
        {

        }

        // Runs after loading, so it creates whichever folder is now in effect: a stored one, which
        // LoadAsync accepts only if it exists, or DefaultOutputFolder.
        Directory.CreateDirectory(GetOutputFolder());
    }



    #region Properties

    /// <summary>
    /// No initializer, so GetItems returns null until SetItems is called.
    /// </summary>
    private List<ConversionItem> items;

    public AccessLevel GetAccessLevel()
    {
        return accessLevel;
    }
    public void SetAccessLevel(AccessLevel value)
    {
        accessLevel = value;
    }

    public string GetStatusMessage()
    {
        return statusMessage;
    }
    public void SetStatusMessage(string
        value)
    {
        statusMessage = value;
    }

    public List<ConversionItem> GetItems()
    {
        return items;
    }
    public void SetItems(List<ConversionItem> value)
    {
        items = value;
    }

    private bool copyOriginalToClipboard;
    private bool copyResultToClipboard;
    private bool lowerToUpper;
    private bool upperToLower;
    private bool plural;
    private bool upperCaseConversion;

    /// <summary>
    /// Starts at Full and keeps that value until UpdateAccessLevel or SetAccessLevel changes it.
    /// </summary>
    private AccessLevel accessLevel = AccessLevel.Full;
    private string statusMessage = string.Empty;

    public string GetOutputFolder()
    {
        return outputFolder;
    }
    /// <summary>
    /// Persists under the a.xt.뙉또() key, the same key SaveAsync writes and LoadAsync reads for the
    /// folder.
    /// </summary>
    public void SetOutputFolder(string value)
    {
        outputFolder = value;
        SaveSetting(a.xt.뙉또(), value);
    }
    private string outputFolder = DefaultOutputFolder;


    public bool GetOpenNextAfterConversion()
    {
        return openNextAfterConversion;
    }

    /// <summary>
    /// Like the other flag setters, stores the flag as bool.ToString() text ("True" or "False"),
    /// which bool.TryParse in LoadAsync reads back.
    /// </summary>
    public void SetOpenNextAfterConversion(bool value)
    {
        openNextAfterConversion = value;
        SaveSetting(a.xt.뙉뗸(), value.ToString());
    }
    private bool openNextAfterConversion = true;

    public bool GetCopyOriginalToClipboard()
    {
        return copyOriginalToClipboard;
    }

    public void SetCopyOriginalToClipboard(bool value)
    {
        copyOriginalToClipboard = value;
        SaveSetting(a.xt.뙉뙰(), value.ToString());
    }

    public bool GetCopyResultToClipboard()
    {
        return copyResultToClipboard;
    }
    public void SetCopyResultToClipboard(bool value)
    {
        copyResultToClipboard = value;
        SaveSetting(a.xt.뙉뗷(), value.ToString());
    }

    public bool GetLowerToUpper()
    {
        return lowerToUpper;
    }
    public void SetLowerToUpper(bool value)
    {
        lowerToUpper = value;
        SaveSetting(a.xt.뙉똍(), value.ToString());
    }

    public bool GetUpperToLower()
    {
        return upperToLower;
    }
    public void SetUpperToLower(bool value)
    {
        upperToLower = value;
        SaveSetting(a.xt.뙉똦(), value.ToString());
    }

    public bool GetPlural()
    {
        return plural;
    }
    public void SetPlural(bool value)
    {
        plural = value;
        SaveSetting(a.xt.뙉똚(), value.ToString());
    }

    public bool GetUpperCaseConversion()
    {
        return upperCaseConversion;
    }
    public void SetUpperCaseConversion(bool value)
    {
        upperCaseConversion = value;
        SaveSetting(a.xt.뙉똈(), value.ToString());
    }

    /// <summary>
    /// Kept only in memory; neither SaveAsync nor LoadAsync touches it.
    /// </summary>
    private string clientId = string.Empty;

    public string GetClientId()
    {
        return clientId;
    }

    public void SetClientId(string value)
    {
        clientId = value;
    }

    protected string userId = string.Empty;

    public string GetUserId()
    {
        return userId;
    }
    public void SetUserId(string value)
    {
        userId = value;
        SaveSetting(a.xt.뙉뙕(), value);
    }
    #endregion

    public override void Reset()
    {
        // Goes through the setter, so the empty user id is also written with SaveSetting, while
        // the status message is cleared only in memory.
        SetUserId(string.Empty);

        SetStatusMessage(string.Empty);

        base.Reset();
    }


    /// <summary>
    /// Gathers the settings into one dictionary and hands it to SettingsStore.SaveAsync. Any
    /// exception, including one from Dictionary.Add on a repeated key, makes it return false
    /// instead of throwing.
    /// </summary>
    public override async Task<bool> SaveAsync()
    {
        try
        {
            Dictionary<string, string> settings = new Dictionary<string, string>();

            settings.Add(a.xt.똂(), GetIsNew().ToString());
            settings.Add(a.xt.뙉또(), GetOutputFolder());

            settings.Add(a.xt.똩(), GetAccountName());
            settings.Add(a.xt.뗽(), GetAccountCode());
            // The user id key is left out of the batch when the id is empty.
            if (!string.IsNullOrEmpty(GetUserId()))
            {
                settings.Add(a.xt.뙉뙕(), GetUserId());
            }
            // The lower-to-upper, upper-to-lower and plural flags are not in this batch; their
            // setters persist them one by one.
            settings.Add(a.xt.뙉똈(), GetUpperCaseConversion().ToString());
            settings.Add(a.xt.뙉뗸(), GetOpenNextAfterConversion().ToString());
            settings.Add(a.xt.뙉뙰(), GetCopyOriginalToClipboard().ToString());
            settings.Add(a.xt.뙉뗷(), GetCopyResultToClipboard().ToString());

            // IsNullOrEmpty also guards the Contains call below against a null mode.
            if (!string.IsNullOrEmpty(GetEngineMode()))
            {
                settings.Add(a.xt.똜뗷(), GetEngineMode());
                // The three extra engine values are written only when the mode contains the
                // a.xt.똜똦() text, the same condition LoadAsync uses to read them back.
                if (GetEngineMode().Contains(a.xt.똜똦()))
                {
                    settings.Add(a.xt.똜똚(), GetUpperCase().ToString());
                    settings.Add(a.xt.똜똈(), GetRangeMin().ToString());
                    settings.Add(a.xt.똜뙕(), GetRangeMax().ToString());
                }
            }

            await SettingsStore.SaveAsync(settings).ConfigureAwait(false);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Assigns fields directly rather than through the setters, so loading does not write each
    /// value back through SaveSetting. Returns true only when the store yielded at least one entry;
    /// both paths end by configuring TextEngine with the current engine mode.
    /// </summary>
    public override async Task<bool> LoadAsync()
    {
        Dictionary<string, string> respostaPayload = await SettingsStore.LoadAsync().ConfigureAwait(false);

        if (respostaPayload.Count > 0)
        {
            if (respostaPayload.ContainsKey(a.xt.똂()))
            {
                // A missing key leaves the field unchanged. Text that is present but not a bool
                // yields false: "yes" fails TryParse, so the && gives false.
                isNew = bool.TryParse(respostaPayload[a.xt.똂()], out bool isNovo) && isNovo;
            }
            if (respostaPayload.ContainsKey(a.xt.뙉또()))
            {
                string path = respostaPayload[a.xt.뙉또()];
                // A stored folder that no longer exists falls back to DefaultOutputFolder rather
                // than keeping the previous value.
                if (Directory.Exists(path))
                {
                    outputFolder = path;
                }
                else
                {
                    outputFolder = DefaultOutputFolder;
                }
            }
            if (respostaPayload.ContainsKey(a.xt.똩()))
            {
                accountName = respostaPayload[a.xt.똩()];
            }
            if (respostaPayload.ContainsKey(a.xt.뗽()))
            {
                accountCode = respostaPayload[a.xt.뗽()];
            }
            if (respostaPayload.ContainsKey(a.xt.뙉뙕()))
            {
                userId = respostaPayload[a.xt.뙉뙕()];
            }
            if (respostaPayload.ContainsKey(a.xt.뙉똈()))
            {
                upperCaseConversion = bool.TryParse(respostaPayload[a.xt.뙉똈()], out bool conversãoDeCaixaAlta) && conversãoDeCaixaAlta;
            }
            if (respostaPayload.ContainsKey(a.xt.뙉뗸()))
            {
                openNextAfterConversion = bool.TryParse(respostaPayload[a.xt.뙉뗸()], out bool abrirProximoAposConversao) && abrirProximoAposConversao;
            }
            if (respostaPayload.ContainsKey(a.xt.뙉뙰()))
            {
                copyOriginalToClipboard = bool.TryParse(respostaPayload[a.xt.뙉뙰()], out bool copyOriginal) && copyOriginal;
            }
            if (respostaPayload.ContainsKey(a.xt.뙉뗷()))
            {
                copyResultToClipboard = bool.TryParse(respostaPayload[a.xt.뙉뗷()], out bool copyResultadorToClipboard) && copyResultadorToClipboard;
            }
            if (respostaPayload.ContainsKey(a.xt.뙉똍()))
            {
                lowerToUpper = bool.TryParse(respostaPayload[a.xt.뙉똍()], out bool minusculasParaMaiusculas) && minusculasParaMaiusculas;
            }
            if (respostaPayload.ContainsKey(a.xt.뙉똦()))
            {
                upperToLower = bool.TryParse(respostaPayload[a.xt.뙉똦()], out bool maiusculasParaMinusculas) && maiusculasParaMinusculas;
            }
            if (respostaPayload.ContainsKey(a.xt.뙉똚()))
            {
                plural = bool.TryParse(respostaPayload[a.xt.뙉똚()], out bool isPlural) && isPlural;
            }
            if (respostaPayload.ContainsKey(a.xt.똜뗷()))
            {
                // A null stored value becomes an empty string before it reaches SetEngineMode.
                SetEngineMode(respostaPayload[a.xt.똜뗷()] ?? string.Empty);

                if (GetEngineMode().Contains(a.xt.똜똦()))
                {
                    // bool.Parse and int.Parse throw on a missing key (KeyNotFoundException) or
                    // malformed text; either case falls to TextEngine.ApplyDefaults instead of
                    // failing the load.
                    try
                    {
                        SetEngineOptions(new EngineOptions(
                            bool.Parse(respostaPayload[a.xt.똜똚()]),
                            int.Parse(respostaPayload[a.xt.똜똈()]),
                            int.Parse(respostaPayload[a.xt.똜뙕()])));
                    }
                    catch
                    {
                        TextEngine.ApplyDefaults();
                    }
                }
            }

            TextEngine.Configure(GetEngineMode());

            return true;
        }
        // Empty store: the fields keep their current values, yet the engine is still configured
        // from GetEngineMode().
        TextEngine.Configure(GetEngineMode());
        return false;
    }

    /// <summary>
    /// Clears the engine options and resets TextEngine, then returns the folder and five flags to
    /// their defaults through their setters, so each is persisted at once. Upper-case conversion
    /// and open-next keep their values.
    /// </summary>
    public void RestoreDefaults()
    {
        SetEngineOptions(null);

        TextEngine.Reset();

        this.SetOutputFolder(DefaultOutputFolder);
        this.SetCopyOriginalToClipboard(false);
        this.SetCopyResultToClipboard(false);
        this.SetLowerToUpper(false);
        SetUpperToLower(false);
        SetPlural(false);
    }

    /// <summary>
    /// Sets accessLevel from the plan, expiry date and licence count. A Servidor, Premium or Pro
    /// plan with an expiry date gets Full only with more than zero whole days left and at least one
    /// licence, and Restricted otherwise.
    /// </summary>
    public void UpdateAccessLevel()
    {
        if (GetPlan() == PlanType.Servidor || GetPlan() == PlanType.Premium || GetPlan() == PlanType.Pro)
        {
            // A paid plan with no expiry date skips this block and, matching neither check below,
            // ends as Restricted.
            if (GetExpirationDate() != null)
            {
                DateTime expiration = GetExpirationDate().Value;
                DateTime today = DateTime.Now.Date;

                // TimeSpan.Days truncates. Expiry tomorrow gives 1 and qualifies. Expiry at 18:00
                // today minus midnight today is 0.75 days, so Days is 0 and the result is
                // Restricted.
                if ((expiration - today).Days > 0)
                {
                    if (GetLicenseQuantity() >= 1)
                    {
                        this.SetAccessLevel(AccessLevel.Full);
                        return;
                    }
                }
                this.SetAccessLevel(AccessLevel.Restricted);
                return;
            }
        }
        // The free-trial plan maps to Trial whatever its dates are.
        if (GetPlan() == PlanType.ProvaGratuita)
        {
            this.SetAccessLevel(AccessLevel.Trial);
            return;
        }
        if (GetPlan() == PlanType.Basico)
        {
            this.SetAccessLevel(AccessLevel.Restricted);
            return;
        }

        this.SetAccessLevel(AccessLevel.Restricted);
    }
}
