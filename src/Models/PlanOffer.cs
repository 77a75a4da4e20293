/*
 * Adds no members, so building one just runs Plan's constructor on the API plan.
 */
namespace Models;

public class PlanOffer : global::Models.Plan
{
  public PlanOffer(Renrozo.Models.Api.Plan product)
    : base(product)
  {
  }
}
