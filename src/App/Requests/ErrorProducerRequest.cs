/*
 * Asks the server for an "errorproducer" response, optionally with a chosen error code. Unlike the
 * other commands, ProcessResponse returns true only when an error came back.
 */
using Client.Network;
using LightmapTransfer;

namespace App.Requests
{
	public class ErrorProducerRequest : ClientCommand
	{
		public ErrorProducerRequest(ServiceLocator requester) : base(requester, "errorproducer")
		{
		}

		public ErrorProducerRequest(ServiceLocator requester, int errorcode) : base(requester, "errorproducer")
		{
			this.AddParameter("errorcode", errorcode);
		}

		public override bool ProcessResponse()
		{
			return this.HasError();
		}
	}
}
