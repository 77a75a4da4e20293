namespace Renrozo.Models;

/// <summary>
/// The states of a music programme that can still be compiled.
/// </summary>
internal static class Strings
{
    public static string EditableProgramState1() => MusicProgramStatus.DaCompilare;
    public static string EditableProgramState2() => MusicProgramStatus.DaRiconsegnare;
}
