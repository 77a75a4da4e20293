/*
 * A sample carries raw audio bytes, an optional duration and a Chromaprint string. IsValid needs
 * either a byte array with at least one byte or a non-empty Chromaprint.
 */
using System.Linq;

namespace Models;

public class AudioSample
{
  public byte[] Audio { get; set; }

  public int? Duration { get; set; }

  public string Chromaprint { get; set; }

  public bool IsValid
  {
    get
    {
      if (this.Audio != null && this.Audio.Any())
      {
        return true;
      }

      if (!string.IsNullOrEmpty(this.Chromaprint))
      {
        return true;
      }

      return false;
    }
  }
}
