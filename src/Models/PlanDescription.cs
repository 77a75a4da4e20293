/*
 * One line of a plan's feature list. Text holds the wording, and Available says whether the plan
 * includes it, as set by Plan's constructor.
 */
namespace Models;

public class PlanDescription
{
  private bool available;

  private string text;

  public bool Available
  {
    get
    {
      return this.available;
    }
    set
    {
      this.available = value;
    }
  }

  public string Text
  {
    get
    {
      return this.text;
    }
    set
    {
      this.text = value;
    }
  }
}
