/*
 * Declares the operations the server calls on a connected display; every one is one-way, so the
 * server sends each push without waiting for the display to handle it.
 */
namespace MPDisplay.API {
    using System.ServiceModel;

    /// <summary>
    /// What the server pushes to a display.
    /// </summary>
    public interface IMessageCallback {
        [OperationContract(IsOneWay = true)]
        void ReceiveMPPropertyMessage(MPProperty property);

        [OperationContract(IsOneWay = true)]
        void ReceiveMPGUIListMessage(MPGUIList property);

        [OperationContract(IsOneWay = true)]
        void ReceiveMPMultiMessage(MPMultiMessage property);

        [OperationContract(IsOneWay = true)]
        void UserConnected(MPDisplayUser user);

        [OperationContract(IsOneWay = true)]
        void UserDisconneted(MPDisplayUser user);

        [OperationContract(IsOneWay = true)]
        void ReceiveMPDisplayMessage(MPMessage message);
    }
}
