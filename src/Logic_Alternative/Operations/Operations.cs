/*
 * Builds the receive and send operations by giving the base Operation a matching initializer,
 * invoker and finalizer. Each constructor also forwards its invoker's packet event to the base
 * class's fire method for that direction.
 */
using Logic_Alternative.Enum;
using Logic_Alternative.EventData;
using Logic_Alternative.Operations.Finalize;
using Logic_Alternative.Operations.Initialize;
using Logic_Alternative.Operations.Invoke;

namespace Logic_Alternative.Operations
{
    public class ReceiveOperation : Operation
    {
        public ReceiveOperation()
        {
            _initializer = new InitializeReceive();
            _invoker = new InvokeReceive();
            _invoker.PacketReceived += FirePacketReceivedEvent;

            _finalizer = new FinalizeReceive();
        }
    }

    public class SendOperation : Operation
    {
        public SendOperation()
        {
            _initializer = new InitializeSend();
            _invoker = new InvokeSend();
            _invoker.PacketToSend += FirePacketToSendEvent;

            _finalizer = new FinalizeSend();
        }
    }
}
