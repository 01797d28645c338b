using Microsoft.Xna.Framework;

namespace Celeste.Mod.Eevee_Skinmod {
	public static class EeveeColor {
		/// <summary>
		/// "#RRGGBB" in upper case, which Calc.HexToColor reads back.
		/// </summary>
		public static string toHex(Color color) {
			return "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
		}
	}
}
