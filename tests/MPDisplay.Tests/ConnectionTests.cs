/*
 * Runs the stub server and a real MessageClient over net.tcp in one process and checks one session
 * from end to end: connect, a property push, an action sent to the server, and the quit that
 * announces the plugin leaving. Completion events and pushed messages arrive on other threads, so
 * each is gathered in a BlockingCollection and taken with a 30-second timeout.
 */
namespace MPDisplay.Tests {
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.ServiceModel;
    using global::MPDisplay.API;
    using global::MPDisplayServer;
    using Xunit;

    public class ConnectionTests {
        /// <summary>
        /// Stands where the window stands: records what the server pushes.
        /// </summary>
        [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
        public class Recorder : IMessageCallback {
            /// <summary>
            /// Callbacks may run at the same time on WCF threads outside any synchronization
            /// context, so they go into this thread-safe queue in arrival order.
            /// </summary>
            public readonly BlockingCollection<object> Received = new BlockingCollection<object>();

            public void ReceiveMPPropertyMessage(MPProperty property) { this.Received.Add(property); }
            public void ReceiveMPGUIListMessage(MPGUIList property) { this.Received.Add(property); }
            public void ReceiveMPMultiMessage(MPMultiMessage property) { this.Received.Add(property); }
            public void UserConnected(MPDisplayUser user) { this.Received.Add(user); }
            public void UserDisconneted(MPDisplayUser user) { this.Received.Add(user); }
            public void ReceiveMPDisplayMessage(MPMessage message) { this.Received.Add(message); }

            /// <summary>
            /// Fails the test if nothing arrives within 30 seconds or if the oldest item is of
            /// another type.
            /// </summary>
            public T Next<T>() {
                object item;
                Assert.True(this.Received.TryTake(out item, 30000));
                return Assert.IsType<T>(item);
            }
        }

        [Fact]
        public void DisplayConnectsReceivesPushesSendsActionsAndHearsThePluginLeave() {
            // Binding to port 0 lets the system choose a free port, which is read and then
            // released for the server to use.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            StringWriter output = new StringWriter();
            // Synchronized guards the StringWriter, because the server writes to it from WCF
            // threads while the test reads it.
            MessageServer server = new MessageServer(TextWriter.Synchronized(output));
            ServiceHost host = server.Open(port);
            try {
                // The client's security must match the server's SecurityMode.None, or the channel
                // cannot be opened.
                NetTcpBinding binding = new NetTcpBinding();
                binding.Security.Mode = SecurityMode.None;
                binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
                Recorder recorder = new Recorder();
                MessageClient client = new MessageClient(new InstanceContext(recorder), binding, new EndpointAddress("net.tcp://127.0.0.1:" + port + "/MPDisplayService"));
                BlockingCollection<AsyncCompletedEventArgs> completed = new BlockingCollection<AsyncCompletedEventArgs>();
                client.ConnectCompleted += (sender, e) => completed.Add(e);
                client.SendToMediaPortalCompleted += (sender, e) => completed.Add(e);
                AsyncCompletedEventArgs done;

                // The display registers only #Title, so the server's tag filter delivers a #Title
                // push to it.
                client.ConnectAsync(new MPDisplayUser("MPDisplay1", new List<MPProperty>() { new MPProperty() { Tag = "#Title" } }));
                Assert.True(completed.TryTake(out done, 30000));
                Assert.Null(done.Error);
                // This cast holds because no send has started yet, so the first completion can
                // only be ConnectCompleted.
                Assert.True(((ConnectCompletedEventArgs)done).Result);
                Assert.Equal("#Title", Assert.Single(Assert.Single(server.Displays).Properties).Tag);

                // Handle runs on the test thread, but the one-way push is received on a WCF
                // thread, so the test waits through Next.
                server.Handle("#Title=Song");
                Assert.Equal("Song", recorder.Next<MPProperty>().Value);

                client.SendToMediaPortalAsync(new MPMessage() { Action = "Play" });
                Assert.True(completed.TryTake(out done, 30000));
                Assert.Null(done.Error);
                // SendToMediaPortal is request-reply, so its completion comes after the server
                // method has returned and its line is already in output.
                Assert.Contains("SendToMediaPortal: Play", output.ToString());

                // quit returns false and pushes UserDisconneted with the plugin's name to every
                // display, whatever tags they registered.
                Assert.False(server.Handle("quit"));
                Assert.Equal("MPDisplayPlugin", recorder.Next<MPDisplayUser>().UserName);
            } finally {
                // Abort tears the host down at once, without waiting on the client session that is
                // still open.
                host.Abort();
            }
        }
    }
}
