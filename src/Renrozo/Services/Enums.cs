/*
 * Enums selecting the setlist export mode and which setlist content is shown.
 */
namespace Renrozo.Services;

public enum SetlistExportMode
{
    Nessuno,
    Live,
    Brano,
    Metadata,
    DownloadedFromDevice,
    

}


public enum ContenutoSetlist
{
    ViewBordero,
    ExportSongsFromBordero,
    ViewBorderoOnDevice
}
