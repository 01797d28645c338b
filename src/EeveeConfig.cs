namespace Celeste.Mod.Eevee_Skinmod {
	/// <summary>
	/// What a player shows of the skin: whether it is on, the dash slot and the palette.
	/// </summary>
	public class EeveeConfig {
		public bool Enabled { get; set; }
		public int Dash { get; set; }
		public SkinPalette palette { get; set; }
	}
}
