/*
 * Base contract that adds a one-way SendMessage operation to both service contracts.
 */
using System.ServiceModel;
using SelriRix.Messaging;

namespace SelriRix.ApplicationService.Share
{
    [ServiceContract]
    public interface IMessage
    {
        [OperationContract(IsOneWay = true)]
        void SendMessage(Message message);
    }
}
