/*
 * Adds no members, so building one just runs Plan's constructor on the API plan.
 */
namespace Models;

public class PlanOption : global::Models.Plan
{
  public PlanOption(Renrozo.Models.Api.Plan product)
    : base(product)
  {
  }
}
