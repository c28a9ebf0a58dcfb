/*
 * Wraps the IMessage contract for a display. ConnectAsync and SendToMediaPortalAsync run their
 * Begin/End pair through DuplexClientBase.InvokeAsync and raise ConnectCompleted or
 * SendToMediaPortalCompleted when it finishes, while Disconnect calls the channel directly and
 * blocks. The callback instance given to the constructor receives what the server pushes over the
 * same session. InvokeAsync posts each completion through the synchronization context current at
 * the call, so when started on a UI thread the events run on that thread.
 */
namespace MPDisplay.API {
    using System;
    using System.ComponentModel;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Threading;

    /// <summary>
    /// The result of ConnectAsync: whether the server accepted the user.
    /// </summary>
    public class ConnectCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;

        public ConnectCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public bool Result {
            get {
                // Before results is read, this throws the call's error wrapped in
                // TargetInvocationException, or InvalidOperationException if the call was
                // cancelled, so a failed connect never reaches the cast below.
                this.RaiseExceptionIfNecessary();
                // Index 0 is the bool that EndConnect returned, put there by the end delegate in
                // ConnectAsync.
                return (bool)this.results[0];
            }
        }
    }

    /// <summary>
    /// The display's duplex proxy to the server; the callback instance receives what the server pushes.
    /// </summary>
    public class MessageClient : DuplexClientBase<IMessage> {
        public MessageClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress) : base(callbackInstance, binding, remoteAddress) {
        }

        public event EventHandler<ConnectCompletedEventArgs> ConnectCompleted;

        public event EventHandler<AsyncCompletedEventArgs> SendToMediaPortalCompleted;

        // The window disconnects through the synchronous Disconnect, which raises no event.
        public event EventHandler<AsyncCompletedEventArgs> DisconnectCompleted;

        public void ConnectAsync(MPDisplayUser user) {
            // The begin delegate takes the user out of inValues, and the end delegate wraps
            // EndConnect's bool in a one-element array that becomes e.Results. The
            // SendOrPostCallback turns the InvokeAsync arguments into ConnectCompletedEventArgs.
            // The null last argument is the user state, so e.UserState is null here.
            this.InvokeAsync((inValues, callback, state) => this.Channel.BeginConnect((MPDisplayUser)inValues[0], callback, state), new object[] { user },
                result => new object[] { this.Channel.EndConnect(result) },
                new SendOrPostCallback(delegate(object state) {
                    InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                    // With no handler attached, the result and any error are dropped.
                    if(this.ConnectCompleted != null) {
                        this.ConnectCompleted(this, new ConnectCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
                    }
                }), null);
        }

        public void SendToMediaPortalAsync(MPMessage message) {
            this.InvokeAsync((inValues, callback, state) => this.Channel.BeginSendToMediaPortal((MPMessage)inValues[0], callback, state), new object[] { message },
                result => {
                    this.Channel.EndSendToMediaPortal(result);
                    // EndSendToMediaPortal returns nothing, so the results are null and the event
                    // carries only the error and the cancellation flag.
                    return null;
                },
                new SendOrPostCallback(delegate(object state) {
                    InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                    if(this.SendToMediaPortalCompleted != null) {
                        this.SendToMediaPortalCompleted(this, new AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
                    }
                }), null);
        }

        /// <summary>
        /// Runs on the calling thread, and any communication failure is thrown to the caller.
        /// </summary>
        public void Disconnect() {
            this.Channel.Disconnect();
        }
    }
}
