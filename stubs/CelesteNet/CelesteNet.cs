// Stand-in for CelesteNet, a game's client and server: an in-process server relays each packet, as bytes, to
// every other connected client; other players appear in a level as ghosts with a PlayerSprite and their id.
using System;
using System.Collections.Generic;
using Monocle;

namespace Celeste.Mod.CelesteNet {
    public class CelesteNetServer {
        public List<CelesteNetClient> Clients { get; } = new List<CelesteNetClient>();

        public CelesteNetClient Connect(string name) {
            CelesteNetClient client = new CelesteNetClient(this, (uint) Clients.Count + 1, name);
            Clients.Add(client);
            return client;
        }

        internal void Relay(CelesteNetClient sender, byte[] packet) {
            foreach (CelesteNetClient client in Clients.ToArray()) {
                if (client != sender) {
                    client.Receive(sender.ID, (byte[]) packet.Clone());
                }
            }
        }
    }

    public class CelesteNetClient {
        private readonly CelesteNetServer server;
        public uint ID { get; }
        public string Name { get; }

        /// <summary>Raised with the sender's id and the packet for each packet another client sent.</summary>
        public event Action<uint, byte[]> OnReceive;

        public CelesteNetClient(CelesteNetServer server, uint id, string name) {
            this.server = server;
            ID = id;
            Name = name;
        }

        public void Send(byte[] packet) => server.Relay(this, packet);

        internal void Receive(uint senderID, byte[] packet) => OnReceive?.Invoke(senderID, packet);
    }

    /// <summary>Another connected player in the level.</summary>
    public class Ghost : Entity {
        public uint PlayerID;
        public PlayerSprite Sprite;

        public Ghost(uint playerID) {
            PlayerID = playerID;
            Sprite = new PlayerSprite(PlayerSpriteMode.Madeline);
        }

        public override void Render() => Sprite.Render();
    }

    public class CelesteNetClientModule : EverestModule {
        public static CelesteNetClientModule Instance;
        public CelesteNetClient Client;

        public CelesteNetClientModule(CelesteNetClient client) {
            Metadata = new EverestModuleMetadata { Name = "CelesteNet.Client", Version = new Version(2, 2, 2) };
            Instance = this;
            Client = client;
        }
    }
}
