namespace Renrozo.Models;

/// <summary>
/// The states of a music programme that can still be compiled, and the format of prices.
/// </summary>
internal static class Strings
{
    public static string EditableProgramState1() => MusicProgramStatus.DaCompilare;
    public static string EditableProgramState2() => MusicProgramStatus.DaRiconsegnare;
    public static string PriceFormat() => "0.00";
}
