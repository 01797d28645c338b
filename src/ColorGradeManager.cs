using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste.Mod.Eevee_Skinmod {
	/// <summary>
	/// A colour grade in the layout GFX.FxColorGrading reads: 16 blocks of 16x16 side by side, the block is the
	/// blue level, the column in a block the red level and the row the green level, each level 0 to 15 standing
	/// for 0, 17, ..., 255. Every colour maps to itself except the key colours of the palette parts.
	/// </summary>
	public class ColorGradeManager {

		/// <summary>
		/// The colour the skin's sprites draw each palette part in; each falls on a cell of its own.
		/// </summary>
		public static readonly (string name, Func<SkinPalette, List<Color>> part, Color key)[] Keys = {
			("ears1", p => p.ears1, Calc.HexToColor("#00FF88")),
			("ears2", p => p.ears2, Calc.HexToColor("#11FF88")),
			("ears3", p => p.ears3, Calc.HexToColor("#22FF88")),
			("hair", p => p.hair, Calc.HexToColor("#33FF88")),
			("fluff1", p => p.fluff1, Calc.HexToColor("#44FF88")),
			("fluff2", p => p.fluff2, Calc.HexToColor("#55FF88")),
			("tail1", p => p.tail1, Calc.HexToColor("#66FF88")),
			("tail2", p => p.tail2, Calc.HexToColor("#77FF88")),
			("tail3", p => p.tail3, Calc.HexToColor("#88FF88")),
			("eyes", p => p.eyes, Calc.HexToColor("#99FF88")),
			("face1", p => p.face1, Calc.HexToColor("#AAFF88")),
			("face2", p => p.face2, Calc.HexToColor("#BBFF88")),
			("frontPaw1", p => p.frontPaw1, Calc.HexToColor("#CCFF88")),
			("frontPaw2", p => p.frontPaw2, Calc.HexToColor("#DDFF88")),
			("backPaw1", p => p.backPaw1, Calc.HexToColor("#EEFF88")),
			("backPaw2", p => p.backPaw2, Calc.HexToColor("#FFFF88")),
			("frontPaw3", p => p.frontPaw3, Calc.HexToColor("#00EE88")),
			("frontPaw4", p => p.frontPaw4, Calc.HexToColor("#11EE88")),
			("backPaw3", p => p.backPaw3, Calc.HexToColor("#22EE88")),
			("backPaw4", p => p.backPaw4, Calc.HexToColor("#33EE88")),
			("body1", p => p.body1, Calc.HexToColor("#44EE88")),
			("body2", p => p.body2, Calc.HexToColor("#55EE88")),
			("tail4", p => p.tail4, Calc.HexToColor("#66EE88")),
			("tail5", p => p.tail5, Calc.HexToColor("#77EE88")),
			("body3", p => p.body3, Calc.HexToColor("#88EE88")),
			("body4", p => p.body4, Calc.HexToColor("#99EE88")),
			("dash", p => p.dash, Calc.HexToColor("#AAEE88")),
			("outline", p => p.outline, Calc.HexToColor("#BBEE88")),
			("mouth", p => p.mouth, Calc.HexToColor("#CCEE88"))
		};

		public Texture2D colorGrade;
		private readonly Color[] cells = new Color[256 * 16];

		public ColorGradeManager() {
			colorGrade = new Texture2D(Engine.Graphics.GraphicsDevice, 256, 16);
			writeIdentity();
		}

		/// <summary>
		/// The cell a colour is graded through, its channels rounded to the nearest level.
		/// </summary>
		public static int Cell(Color color) {
			return (color.G + 8) / 17 * 256 + (color.B + 8) / 17 * 16 + (color.R + 8) / 17;
		}

		private void writeIdentity() {
			for (int i = 0; i < cells.Length; i++) {
				cells[i] = new Color(i % 16 * 17, i / 256 * 17, i % 256 / 16 * 17);
			}
			colorGrade.SetData(cells);
		}

		/// <summary>
		/// Writes the identity grade, then each part's key cell with that part's colour at the given slot (0 to 4).
		/// </summary>
		public void writeColor(SkinPalette palette, int slot) {
			writeIdentity();
			foreach (var (_, part, key) in Keys) {
				cells[Cell(key)] = part(palette)[slot];
			}
			colorGrade.SetData(cells);
		}

		/// <summary>
		/// Paints the fluff with the given colour and its shade 50 darker per channel, stopping at 0.
		/// </summary>
		public void CustomDash(Color color) {
			Color shade = color;
			shade.R = (byte)(shade.R > 50 ? shade.R - 50 : 0);
			shade.G = (byte)(shade.G > 50 ? shade.G - 50 : 0);
			shade.B = (byte)(shade.B > 50 ? shade.B - 50 : 0);
			cells[Cell(Keys[4].key)] = color;
			cells[Cell(Keys[5].key)] = shade;
			colorGrade.SetData(cells);
		}
	}
}
