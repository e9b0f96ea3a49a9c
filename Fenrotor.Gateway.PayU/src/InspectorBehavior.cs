/*
 * Attaches a ClientInspector to a client endpoint's runtime, so its headers are added to each
 * request. The validation, binding and dispatch hooks are empty, so it has no effect on the
 * service side.
 */
using System;
using System.ServiceModel.Configuration;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;

namespace Fenrotor.Gateway.PayU
{
  public class InspectorBehavior : IEndpointBehavior
  {
    public ClientInspector ClientInspector { get; set; }
    public InspectorBehavior(ClientInspector clientInspector)
    {
      this.ClientInspector = clientInspector;
    }

    public void Validate(ServiceEndpoint endpoint) { }

    public void AddBindingParameters(ServiceEndpoint endpoint,
        BindingParameterCollection bindingParameters) { }

    public void ApplyDispatchBehavior(ServiceEndpoint endpoint,
        EndpointDispatcher endpointDispatcher) { }

    public void ApplyClientBehavior(ServiceEndpoint endpoint,
         ClientRuntime clientRuntime)
    {
      // A null inspector is only caught here, when the client runtime is built, and not in the
      // constructor.
      if (this.ClientInspector == null)
        throw new InvalidOperationException(
          "The ClientInspector has not been " +
            "set in InspectorBehavior.");
      clientRuntime.MessageInspectors.
        Add(this.ClientInspector);
    }
  }
}
