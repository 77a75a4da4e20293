namespace 뙠;

/// <summary>
/// Adds nothing to Plan; its constructor only forwards the product.
/// </summary>
public class PlanOption : global::뙍.Plan
{
  public PlanOption(Renrozo.Models.Api.Plan product)
    : base(product)
  {
  }
}
