namespace MPDisplay.API {
    using System;
    using System.ServiceModel;

    /// <summary>
    /// The server's contract. The Begin/End forms are the client's asynchronous view of the same
    /// operations; the server is dispatched through the synchronous ones.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IMessageCallback))]
    public interface IMessage {
        [OperationContract]
        bool Connect(MPDisplayUser user);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginConnect(MPDisplayUser user, AsyncCallback callback, object asyncState);

        bool EndConnect(IAsyncResult result);

        [OperationContract]
        void Disconnect();

        [OperationContract]
        void SendToMediaPortal(MPMessage message);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginSendToMediaPortal(MPMessage message, AsyncCallback callback, object asyncState);

        void EndSendToMediaPortal(IAsyncResult result);
    }
}
