/*
 * Puts a fixed set of SOAP headers at the front of every outgoing client message and ignores
 * replies; InspectorBehavior registers it on an endpoint.
 */
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace Fenrotor.Gateway.PayU
{
  public class ClientInspector : IClientMessageInspector
  {
    public MessageHeader[] Headers { get; set; }

    public ClientInspector(params MessageHeader[] headers)
    {
      this.Headers = headers;
    }

    public object BeforeSendRequest(ref Message request,
        System.ServiceModel.IClientChannel channel)
    {
      if (this.Headers != null)
        for (int i = this.Headers.Length - 1; i >= 0; i--)
        {
           request.Headers.Insert(0, this.Headers[i]);
        }
      return request;
    }

    public void AfterReceiveReply(ref Message reply, object correlationState)
    {
    }
  }
}
