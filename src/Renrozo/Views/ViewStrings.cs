/*
 * Hands out fixed literals for the settings page built in code: control names, resource keys,
 * style classes and the cue values of a shake animation. Each method returns the same constant on
 * every call. A name changed here must still match the name its control is registered under, or
 * the lookup by that name finds nothing. SettingsView's constructor looks up 26 of the names; the
 * other names, the keys and the values are not looked up there.
 */
namespace Renrozo.Views;

/// <summary>
/// The names, style classes, resource keys and animation values of the settings page built in code
/// (Settings): the names are the fields of the page SettingsView that uses them.
/// </summary>
public static class ViewStrings
{
    /// <summary>
    /// Every Find in SettingsView's constructor passes one of these exact strings to Settings's
    /// name scope.
    /// </summary>
    public static string LayoutGridName() => "MainGrid";
    public static string TitleName() => "TitoloText";
    public static string ColumnsPanelName() => "ColonneStackPanel";
    public static string ScrollViewerName() => "ImpostazioniScrollViewer";
    public static string LeftColumnName() => "ColonnaSinistraStackPanel";
    public static string RightColumnName() => "ColonnaDestraStackPanel";
    public static string RecordingHeaderName() => "RegistrazioneText";
    /// <summary>
    /// Each looked-up literal equals the name of the SettingsView field it fills. For example,
    /// RecordingPathName gives "PercorsoDiRegistrazioneField", which fills
    /// PercorsoDiRegistrazioneField.
    /// </summary>
    public static string SaveEventRecordingName() => "RegistraEventoCheckBox";
    public static string RecordingPathLabelName() => "PercorsoDiRegistrazioneText";
    public static string RecordingPathHintName() => "PercorsoDiRegistrazioneHintText";
    public static string RecordingPathName() => "PercorsoDiRegistrazioneField";
    public static string RecordingPathUnderlineName() => "PercorsoDiRegistrazioneBorder";
    public static string ChooseRecordingPathName() => "PercorsoDiRegistrazioneButton";
    public static string RecordingDeviceLabelName() => "DispositivoDiRegistrazioneText";
    public static string RecordingDevicesName() => "DispositivoDiRegistrazioneComboBox";
    public static string RecordingDevicesUnderlineName() => "DispositivoDiRegistrazioneBorder";
    public static string ChannelsPanelName() => "CanaliAsioStackPanel";
    public static string ChannelsLabelName() => "CanaliAsioText";
    public static string ChannelsName() => "CanaliAsioComboBox";
    public static string ChannelsUnderlineName() => "CanaliAsioBorder";
    /// <summary>
    /// Separators, headers and labels such as this one have no SettingsView field and are not
    /// looked up by it.
    /// </summary>
    public static string RecordingSeparatorName() => "RegistrazioneSeparatore";
    public static string RecognitionHeaderName() => "RiconoscimentoText";
    public static string PreferTagsName() => "PreferisciTagCheckBox";
    public static string SearchMissingTagsName() => "CercaMetadataMancantiCheckBox";
    public static string SiaeHeaderName() => "SiaeText";
    public static string SiaeHintName() => "SiaeHintText";
    public static string EmailName() => "EmailField";
    public static string EmailUnderlineName() => "EmailBorder";
    public static string PasswordName() => "PasswordField";
    public static string PasswordUnderlineName() => "PasswordBorder";
    public static string LoginInProgressName() => "LoginInCorsoText";
    public static string LoggedInName() => "AccessoEseguitoText";
    public static string UsernameName() => "UsernameText";
    public static string LoginName() => "AccediButton";
    public static string LoginProgressName() => "SiaeProgressRing";
    public static string LogoutName() => "LogoutButton";
    public static string SiaeSeparatorName() => "SiaeSeparatore";
    public static string OtherSettingsHeaderName() => "AltreImpostazioniText";
    public static string DetailedViewName() => "AbilitaVisualizzazioneDettagliataInRevisioneFinaleCheckBox";
    public static string DisableSiaeDataRequestName() => "DisabilitaSiaeDataRequestCheckBox";
    public static string ExcludeShortTracksName() => "EscludiBraniCortiDaRiconoscimentoLiveCheckBox";
    public static string ResetHeaderName() => "RipristinoText";
    public static string RestoreLabelName() => "RipristinaText";
    public static string RestoreName() => "RipristinaButton";
    public static string ResetSeparatorName() => "RipristinoSeparatore";
    public static string ImportExportHeaderName() => "ImportaEsportaText";
    public static string ImportLabelName() => "ImportaText";
    public static string ImportName() => "ImportaButton";
    public static string ExportLabelName() => "EsportaText";
    public static string ExportName() => "EsportaButton";
    public static string ImportExportSeparatorName() => "ImportaEsportaSeparatore";
    /// <summary>
    /// The update button is not looked up by SettingsView; its click goes through Settings to
    /// CheckForUpdatesAsync.
    /// </summary>
    public static string CheckForUpdatesName() => "AggiornaButton";
    public static string VersionHeaderName() => "VersioneTitoloText";
    public static string VersionPanelName() => "VersioneStackPanel";
    public static string VersionName() => "VersioneText";
    public static string UpdateDatePanelName() => "DataUltimoAggiornamentoStackPanel";
    public static string UpdateDateName() => "DataUltimoAggiornamentoText";

    /// <summary>
    /// These return resource keys for the app's resources, not control names.
    /// </summary>
    public static string NumericResourceKey() => "SettingsFontSize";
    public static string ForegroundKey() => "TextForegroundBrush";
    public static string HighlightForegroundKey() => "Blue";
    public static string UnderlineBrushKey() => "SeparatorBrush";
    public static string CornerRadiusKey() => "DialogCornerRadius";
    public static string ProgressRingForegroundKey() => "LoadingRingBrush";
    /// <summary>
    /// These return style class names, not control names.
    /// </summary>
    public static string ButtonClass() => "SettingsButton";
    public static string CheckBoxClass() => "SettingsCheckBox";
    public static string TextBoxClass() => "SettingsTextBox";
    public static string PasswordClass() => "SettingsPassword";
    public static string TextBlockClass() => "SettingsHighlight";
    public static string LogoutButtonClass() => "SettingsLogout";
    /// <summary>
    /// The same text as the class AutoFillView sets on a table row in error.
    /// </summary>
    public static string ShakeClass() => "error";
    /// <summary>
    /// The iteration count is a string, "1", so the animation runs once.
    /// </summary>
    public static string ShakeIterationCount() => "1";
    /// <summary>
    /// Nine cues from 0% to 100% in steps of one eighth, rounded down: 12.5 becomes 12, 37.5
    /// becomes 37, 62.5 becomes 62 and 87.5 becomes 87.
    /// </summary>
    public static string ShakeCue1() => "0%";
    public static string ShakeCue2() => "12%";
    public static string ShakeCue3() => "25%";
    public static string ShakeCue4() => "37%";
    public static string ShakeCue5() => "50%";
    public static string ShakeCue6() => "62%";
    public static string ShakeCue7() => "75%";
    public static string ShakeCue8() => "87%";
    public static string ShakeCue9() => "100%";
    /// <summary>
    /// A dash until replaced. The update date text is overwritten after each update check in
    /// SettingsView.CheckForUpdatesAsync.
    /// </summary>
    public static string VersionText() => "-";
    public static string UpdateDateText() => "-";
}
