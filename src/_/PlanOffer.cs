namespace 뙠;

/// <summary>
/// Adds nothing to Plan; its constructor only forwards the product.
/// </summary>
public class PlanOffer : global::뙍.Plan
{
  public PlanOffer(Renrozo.Models.Api.Plan product)
    : base(product)
  {
  }
}
