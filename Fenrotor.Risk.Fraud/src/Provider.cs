/*
 * Base for fraud providers. Each of the four operations throws NotImplementedException unless a
 * subclass overrides it. SupportedMethods is a flag set a caller can test before calling, and
 * Timeout is a setting stored for subclasses.
 */
using System;

namespace Fenrotor.Risk.Fraud
{
  public abstract class Provider
  {
    /// <summary>
    /// Defaults to 30000 until a caller sets Timeout. No range is checked.
    /// </summary>
    private int timeout = 30000;

    /// <summary>
    /// An auto-property that starts at 0, meaning no flags. Values combine with |, for example
    /// GetFraudScore | TrackPage gives 9.
    /// </summary>
    public SupportedMethodFlag SupportedMethods { get; set; }
    public int Timeout { set { this.timeout = value; } get { return this.timeout; } }

    /// <summary>
    /// The request goes to the subclass override. Calling a method that was not overridden throws
    /// NotImplementedException.
    /// </summary>
    public virtual FraudScoreResponse GetFraudScore(FraudScoreRequest request)
    {
      throw new NotImplementedException();
    }
    public virtual FraudLabelResponse LabelFraud(FraudLabelRequest request)
    {
      throw new NotImplementedException();
    }
    public virtual FraudOrderCompletedEventResponse RegisterOrderCompletedEvent(FraudOrderCompletedEventRequest request)
    {
      throw new NotImplementedException();
    }
    public virtual FraudPageResponse TrackPage(FraudPageRequest request)
    {
      throw new NotImplementedException();
    }
  }
}
