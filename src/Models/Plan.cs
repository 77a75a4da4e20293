/*
 * Wraps an API plan in a bindable model for display. Prices, subscription days and recognition
 * hours are copied once into readonly fields. Name, discount text, recognition count, store
 * identifiers and subscription type stay settable. The constructor also turns each parsed
 * description string into a PlanDescription flagged available or not. PropertyChanged is raised
 * only through OnPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using a;

namespace Models;

public class Plan : INotifyPropertyChanged
{
  /// <summary>
  /// These five readonly fields are assigned only in the constructor and exposed through get-only
  /// properties, so pricing and duration are fixed once the plan is built.
  /// </summary>
  private readonly string price;

  private readonly string originalPrice;

  private readonly string parsedPrice;

  private readonly int subscriptionDays;

  private readonly int? recognitionHours;

  private string name;

  private string discountDescription;

  private List<PlanDescription> descriptions;

  private int? recognitionCount;

  private string planSku;

  private string payPalPlanId;

  private string stripePlanId;

  private Renrozo.SubscriptionType subscriptionType;

  public string Price => this.price;

  public string OriginalPrice => this.originalPrice;

  public string ParsedPrice => this.parsedPrice;

  public int SubscriptionDays => this.subscriptionDays;

  public int? RecognitionHours => this.recognitionHours;

  public string Name
  {
    get
    {
      return this.name;
    }
    set
    {
      this.name = value;
    }
  }

  public string DiscountDescription
  {
    get
    {
      return this.discountDescription;
    }
    set
    {
      this.discountDescription = value;
    }
  }

  public List<PlanDescription> Descriptions
  {
    get
    {
      return this.descriptions;
    }
    set
    {
      this.descriptions = value;
    }
  }

  public int? RecognitionCount
  {
    get
    {
      return this.recognitionCount;
    }
    set
    {
      this.recognitionCount = value;
    }
  }

  public string PlanSku
  {
    get
    {
      return this.planSku;
    }
    set
    {
      this.planSku = value;
    }
  }

  public string PayPalPlanId
  {
    get
    {
      return this.payPalPlanId;
    }
    set
    {
      this.payPalPlanId = value;
    }
  }

  public string StripePlanId
  {
    get
    {
      return this.stripePlanId;
    }
    set
    {
      this.stripePlanId = value;
    }
  }

  public Renrozo.SubscriptionType SubscriptionType
  {
    get
    {
      return this.subscriptionType;
    }
    set
    {
      this.subscriptionType = value;
    }
  }

  public event PropertyChangedEventHandler PropertyChanged;

  /// <summary>
  /// Reading product throws if it is null. The foreach below also throws if ParsedDescription is
  /// null.
  /// </summary>
  public Plan(Renrozo.Models.Api.Plan product)
  {
    this.price = product.Price;
    this.parsedPrice = product.ParsedPrice;
    this.subscriptionDays = product.SubscriptionDays;
    this.recognitionHours = product.RecognitionHours;
    this.Name = product.Name;
    this.DiscountDescription = product.DiscountDescription;
    this.originalPrice = product.ParsedOriginalPrice;
    // Each plan gets its own new list, so its descriptions are never shared with the API object.
    this.Descriptions = new List<PlanDescription>();
    foreach (string item in product.ParsedDescription)
    {
      PlanDescription item2 = new PlanDescription();
      // An entry containing the string from xt.똜뙘() has every occurrence replaced with the string
      // from xt.뙰() and is flagged unavailable. Any other entry is kept as is and flagged
      // available. Both Contains and Replace match ordinally and are case-sensitive.
      if (item.Contains(xt.똜뙘()))
      {
        item2.Text = item.Replace(xt.똜뙘(), xt.뙰());
        item2.Available = false;
      }
      else
      {
        item2.Text = item;
        item2.Available = true;
      }

      this.Descriptions.Add(item2);
    }

    this.RecognitionCount = product.RecognitionCount;
    this.PlanSku = product.PlanSku;
    this.PayPalPlanId = product.PayPalPlanId;
    this.StripePlanId = product.StripePlanId;
    this.SubscriptionType = product.SubscriptionType;
  }

  /// <summary>
  /// Passes the calling member's name when no name is given, through CallerMemberName. When no
  /// handler is attached, nothing happens.
  /// </summary>
  protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
  {
    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
  }
}
