/*
 * Shares skin configs between CelesteNet players: SendPaletteSkin writes the local player's config
 * as bytes and sends it, and every packet the client gets passes through handle, which decodes it,
 * stores it by sender id and re-skins any ghost of that sender in the current scene. The settings'
 * enable flag and sync mode gate both directions, so modes 0 and 1 send and modes 0 and 2 receive.
 * Write and Read walk one cached property array in the same order, so each part's colours sit at
 * the same place in every packet.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Celeste.Mod.CelesteNet;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.Eevee_Skinmod {
	/// <summary>
	/// Shares the player's palette with the other CelesteNet players and keeps the palettes they send.
	/// Sync modes: 0 SendReceive, 1 Send, 2 Receive, 3 None.
	/// </summary>
	public class CelesteNetEeveeComponent {
		/// <summary>
		/// The latest component built replaces this, and the ghost render hook reads Configs
		/// through it.
		/// </summary>
		public static CelesteNetEeveeComponent Instance;
		public Dictionary<uint, EeveeConfig> Configs = new Dictionary<uint, EeveeConfig>();
		private readonly CelesteNetClient client;

		public CelesteNetEeveeComponent(CelesteNetClient client) {
			Instance = this;
			this.client = client;
			client.OnReceive += handle;
		}

		public void SendPaletteSkin() {
			EeveeSettings settings = EeveeModule.Settings;
			if (settings.cNetEnable && (settings.cNetSyncMode == 0 || settings.cNetSyncMode == 1)) {
				client.Send(DataEeveeConfig.Write(EeveeModule.PlayerConfig));
			}
		}

		private void handle(uint playerID, byte[] packet) {
			EeveeSettings settings = EeveeModule.Settings;
			EeveeConfig config = DataEeveeConfig.Read(packet);
			if (config == null || !settings.cNetEnable || !(settings.cNetSyncMode == 0 || settings.cNetSyncMode == 2)) {
				return;
			}
			// A later packet from the same player replaces the earlier config, and the render hook
			// uses it from the next draw on.
			Configs[playerID] = config;
			if (Engine.Scene != null) {
				foreach (Ghost ghost in Engine.Scene.Tracker.GetEntities<Ghost>()) {
					if (ghost.PlayerID == playerID) {
						EeveeModule.Instance.trySwapSkin(ghost.Sprite, config.Enabled);
					}
				}
			}
		}
	}

	/// <summary>
	/// The mod's CelesteNet data: a player's config, written and read field by field, five colours a part.
	/// </summary>
	public static class DataEeveeConfig {
		public const string DataID = "eeveeConfig";
		private static readonly PropertyInfo[] parts = typeof(SkinPalette).GetProperties();

		public static byte[] Write(EeveeConfig config) {
			MemoryStream stream = new MemoryStream();
			using (BinaryWriter writer = new BinaryWriter(stream)) {
				writer.Write(DataID);
				writer.Write(config.Enabled);
				writer.Write(config.Dash);
				foreach (PropertyInfo part in parts) {
					List<Color> colors = (List<Color>) part.GetValue(config.palette);
					for (int i = 0; i < 5; i++) {
						// BinaryWriter writes a byte array raw, with no length prefix, so Read
						// takes back exactly four bytes per colour; a part list with fewer than
						// five colours makes the index throw.
						writer.Write(new[] { colors[i].R, colors[i].G, colors[i].B, colors[i].A });
					}
				}
			}
			// ToArray still works on a MemoryStream closed along with the writer, and closing
			// flushed every byte first.
			return stream.ToArray();
		}

		/// <summary>
		/// Null for a packet of another data type.
		/// </summary>
		public static EeveeConfig Read(byte[] packet) {
			using (BinaryReader reader = new BinaryReader(new MemoryStream(packet))) {
				if (reader.ReadString() != DataID) {
					return null;
				}
				EeveeConfig config = new EeveeConfig { Enabled = reader.ReadBoolean(), Dash = reader.ReadInt32(), palette = new SkinPalette() };
				foreach (PropertyInfo part in parts) {
					List<Color> colors = new List<Color>();
					for (int i = 0; i < 5; i++) {
						colors.Add(new Color(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte()));
					}
					part.SetValue(config.palette, colors);
				}
				return config;
			}
		}
	}
}
