/*
 * Holds outbound web addresses as compile-time constants. Const values are copied into each
 * assembly that references them, so a changed value reaches other assemblies only after they are
 * rebuilt. Each constant is written out in full rather than built from BaseUrl, so editing BaseUrl
 * alters no other entry.
 */
namespace Models;

public class WebLinks
{
  private const string BaseUrl = "https://www.vendor.example/renrozo/";

  public const string Register = "https://www.vendor.example/renrozo/registrati";

  public const string CustomerArea = "https://www.vendor.example/renrozo/area-clienti";

  public const string ForgotPassword = "https://www.vendor.example/renrozo/password-dimenticata";

  public const string FreeTrial = "https://www.vendor.example/renrozo/prova-gratuita";

  public const string Purchase = "https://www.vendor.example/renrozo/acquista";

  public const string Checkout = "https://www.vendor.example/pagamenti/checkout";

  public const string Terms = "https://www.vendor.example/renrozo/termini-e-condizioni";

  public const string Eula = "https://www.vendor.example/renrozo/eula";

  public const string Faq = "https://www.vendor.example/renrozo/guida/faq";

  public const string Support = "https://www.vendor.example/renrozo/supporto";

  public const string Facebook = "https://www.facebook.com/examplevendor";

  public const string Instagram = "https://www.instagram.com/examplevendor";

  public const string YouTube = "https://www.youtube.com/channel/EXAMPLE_CHANNEL_ID";
}
