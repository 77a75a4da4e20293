/*
 * Groups a file's path, duration and audio samples. FileName is worked out from FilePath through
 * TagNames on every read.
 */
using System.Collections.Generic;

namespace Models;

public class AudioFile
{
  public string FilePath { get; set; }

  public string FileName => TagNames.FileName(this.FilePath);

  public int Duration { get; set; }

  public List<AudioSample> AudioSamples { get; set; }

  public bool IsFromMix { get; set; }
}
