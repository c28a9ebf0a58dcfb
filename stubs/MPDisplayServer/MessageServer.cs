// Stand-in for the media center's MPDisplay server, which cannot be had here. It hosts IMessage on
// net.tcp://127.0.0.1:<port>/MPDisplayService, keeps the connected displays, and relays the lines
// typed at its console to them as the media center's pushes.
namespace MPDisplayServer {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using global::MPDisplay.API;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class MessageServer : IMessage {
        private readonly Dictionary<IMessageCallback, MPDisplayUser> displays = new Dictionary<IMessageCallback, MPDisplayUser>();
        private readonly TextWriter output;

        public MessageServer(TextWriter output) {
            this.output = output;
        }

        public MPDisplayUser[] Displays {
            get {
                lock(this.displays) {
                    return this.displays.Values.ToArray();
                }
            }
        }

        public static void Main(string[] args) {
            int port = args.Length > 0 ? int.Parse(args[0]) : 44444;
            MessageServer server = new MessageServer(Console.Out);
            ServiceHost host = server.Open(port);
            Console.WriteLine("Listening on net.tcp://127.0.0.1:" + port + "/MPDisplayService: #Tag=value, list #Tag a|b|c, multi #A=1;#B=2, quit");
            string line;
            bool running = true;
            while(running && (line = Console.ReadLine()) != null) {
                try {
                    running = server.Handle(line);
                } catch(Exception ex) {
                    Console.WriteLine(ex.Message);
                }
            }
            host.Close();
        }

        public ServiceHost Open(int port) {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            binding.ReceiveTimeout = new TimeSpan(7, 0, 0, 0, 0);
            ServiceHost host = new ServiceHost(this);
            host.AddServiceEndpoint(typeof(IMessage), binding, "net.tcp://127.0.0.1:" + port + "/MPDisplayService");
            host.Open();
            return host;
        }

        /// <summary>
        /// One console line of the media center; false once it has quit.
        /// </summary>
        public bool Handle(string line) {
            if(line == "quit") {
                MPDisplayUser plugin = new MPDisplayUser("MPDisplayPlugin", new List<MPProperty>());
                this.Push(null, display => display.UserDisconneted(plugin));
                return false;
            }
            if(line.StartsWith("list ")) {
                string[] parts = line.Substring(5).Split(new char[] { ' ' }, 2);
                MPGUIList list = new MPGUIList() { Tag = parts[0], Items = parts.Length > 1 ? parts[1].Split('|').ToList() : new List<string>() };
                this.Push(null, display => display.ReceiveMPGUIListMessage(list));
            } else if(line.StartsWith("multi ")) {
                MPMultiMessage message = new MPMultiMessage() { Properties = line.Substring(6).Split(';').Select(ParseProperty).ToList() };
                this.Push(null, display => display.ReceiveMPMultiMessage(message));
            } else if(line.StartsWith("#")) {
                MPProperty property = ParseProperty(line);
                this.Push(property.Tag, display => display.ReceiveMPPropertyMessage(property));
            }
            return true;
        }

        private static MPProperty ParseProperty(string text) {
            int equals = text.IndexOf('=');
            return new MPProperty() { Tag = text.Substring(0, equals), Value = text.Substring(equals + 1) };
        }

        /// <summary>
        /// Sends to every display, or with a tag to those that registered it; a display whose
        /// channel fails is forgotten.
        /// </summary>
        private void Push(string tag, Action<IMessageCallback> send) {
            foreach(KeyValuePair<IMessageCallback, MPDisplayUser> display in this.DisplaysWith(tag)) {
                try {
                    send(display.Key);
                } catch(Exception ex) {
                    this.output.WriteLine("Lost " + display.Value.UserName + ": " + ex.Message);
                    lock(this.displays) {
                        this.displays.Remove(display.Key);
                    }
                }
            }
        }

        private List<KeyValuePair<IMessageCallback, MPDisplayUser>> DisplaysWith(string tag) {
            lock(this.displays) {
                return this.displays.Where(d => tag == null || (d.Value.Properties != null && d.Value.Properties.Exists(p => p.Tag == tag))).ToList();
            }
        }

        public bool Connect(MPDisplayUser user) {
            lock(this.displays) {
                this.displays[OperationContext.Current.GetCallbackChannel<IMessageCallback>()] = user;
            }
            this.output.WriteLine("Connected: " + user.UserName);
            return true;
        }

        public void Disconnect() {
            lock(this.displays) {
                this.displays.Remove(OperationContext.Current.GetCallbackChannel<IMessageCallback>());
            }
        }

        public void SendToMediaPortal(MPMessage message) {
            this.output.WriteLine("SendToMediaPortal: " + message.Action);
        }

        // WCF dispatches the server through the synchronous operations; the asynchronous forms
        // belong to the client's view of the contract.
        public IAsyncResult BeginConnect(MPDisplayUser user, AsyncCallback callback, object asyncState) {
            throw new NotSupportedException();
        }

        public bool EndConnect(IAsyncResult result) {
            throw new NotSupportedException();
        }

        public IAsyncResult BeginSendToMediaPortal(MPMessage message, AsyncCallback callback, object asyncState) {
            throw new NotSupportedException();
        }

        public void EndSendToMediaPortal(IAsyncResult result) {
            throw new NotSupportedException();
        }
    }
}
