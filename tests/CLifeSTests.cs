/*
 * Tests the program by deriving from its form, which gives them CLIFES_Objekt, the menu and the
 * protected OnMouseDown, and by calling CLifeS by hand. The client is 100 x 100 at cell size 10,
 * so the field is 10 x 10. Lauf clicks cells, runs to a given generation or until the run ends,
 * then returns to input mode.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CLS;
using Xunit;

public class CLifeSTests : ColorLIFESound {
	CLIFES C => CLIFES_Objekt;

	void Schritte(int n) { while(n-- > 0) C.CLifeS(); }
	void Menue(int i) => Menu.MenuItems[0].MenuItems[i].PerformClick();
	/// <summary>
	/// Assumes 10 columns.
	/// </summary>
	int Zelle(int x, int y) => C.MatrixX[y * 10 + x];

	/// <summary>
	/// Clicks land at cell·10 pixels. Each click is followed by three steps, giving the program
	/// steps in which to apply it.
	/// </summary>
	void Lauf(int g, params int[] xy) {
		for(int i = 0; i < xy.Length; i += 2) {
			OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, xy[i] * 10, xy[i + 1] * 10, 0));
			Schritte(3);
		}
		Menue(0);
		while((CLSGlobals.Generation < g) && !CLSGlobals.GenNull) C.CLifeS();
		Menue(1);
		Schritte(3);
	}

	public CLifeSTests() {
		ClientSize = new Size(100, 100);
		Schritte(1);
	}

	[Fact]
	public void Start() {
		Assert.Equal(100, C.MatrixX.Length);
	}

	[Fact]
	public void Eingabe() {
		Lauf(0, 2, 3, 4, 3, 2, 3);
		Assert.Equal(new[] { 0, 1, 1 }, new[] { Zelle(2, 3), Zelle(4, 3), CLSGlobals.ZellenAnz });
	}

	[Fact]
	public void Gleiter() {
		Lauf(4, 2, 1, 3, 2, 1, 3, 2, 3, 3, 3);
		Assert.Equal(new[] { 1, 2, 4, 3, 1 }, new[] { Zelle(3, 2), Zelle(4, 3), Zelle(2, 4), Zelle(3, 4), Zelle(4, 4) });
	}

	/// <summary>
	/// The four corners form a 2 x 2 block across the wrapping edges and are konstant at generation
	/// 1. Cells 9, 0 and 1 of row 5 form a blinker, alternierend at generation 2. A lone cell dies.
	/// </summary>
	[Theory]
	[InlineData("1 Zellen 4 konstant", 9, 9, 0, 9, 9, 0, 0, 0)]
	[InlineData("2 Zellen 3 alternierend", 9, 5, 0, 5, 1, 5)]
	[InlineData("Zellen 0 ausgestorben", 5, 5)]
	public void Laufende(string Ende, params int[] Zellen) {
		Lauf(9, Zellen);
		Assert.EndsWith(Ende, StatusBar.Text);
	}

	[Fact]
	public void Klang() {
		CLSGlobals.Mindestzeit = 0;
		DateTime t = DateTime.Now;
		Lauf(2, 1, 1, 2, 1, 3, 1);
		// Expects the run to outlast the 0.1 s tone.
		Assert.True((DateTime.Now - t).TotalSeconds > 0.1);
	}

	[Fact]
	public void Darstellung() {
		Menue(2);
		Lauf(0, 5, 5);
		Darstellung_Dialog.Zellengroesse.Value = 20;
		Schritte(1);
		Assert.Equal(5, C.MatrixSpalten);
	}

	[Fact]
	public void Grundfarben_fortlaufend() {
		Menue(2);
		Darstellung_Dialog.Fortlaufend.Checked = true;
		Color c = CLSGlobals.ZPalAnwender[19];
		Lauf(1, 5, 5);
		// Expects entry 20 to exceed entry 19 by (14, 14, 8), not by the plain steps (4, 8, 4),
		// once fortlaufend is checked and a generation has run.
		Assert.Equal(Color.FromArgb(c.R + 14, c.G + 14, c.B + 8), CLSGlobals.ZPalAnwender[20]);
	}
}
