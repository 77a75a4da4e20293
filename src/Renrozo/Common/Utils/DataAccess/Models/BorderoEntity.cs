/*
 * Stored bordero record keyed by Id, with upload flag, last change time, a song count kept as its
 * own column and its songs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Renrozo.Common.Utils.DataAccess.Models;

public class BorderoEntity
{
    [Key] public int Id { get; set; }

    public string? BorderoUser { get; set; }

    public string? Name { get; set; }
    public bool IsUploaded { get; set; }
    public DateTime LastModified { get; set; }
    public int SongsCount { get; set; }

    public List<SongEntity>? SongList { get; set; }
}
