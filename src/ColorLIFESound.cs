/*
 * Runs a colored Game of Life on a cell field that wraps at its edges, inside a Windows Forms
 * window, and can play a tone whose pitch follows the cell count. ColorLIFESound builds the
 * palette, the menu and the window, and its timer calls CLifeS on the CLIFES object once per tick.
 * SPVW holds the steps that size the field, compute generations, draw, apply mouse edits and play
 * sound, and it works on that same CLIFES object through C. All parts share one CLIFES_GLOBALS
 * instance. Menu, mouse and paint handlers only set flags such as GenNull, NeueEingabe and
 * Ausgabezwang, which the stepping code reads on later ticks.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX.DirectSound;
using zenraTra;

namespace zenraTra {
	public class BASIS_GLOBALS {
		/// <summary>
		/// User_Language picks a row of the text tables: 1 selects row 0.
		/// </summary>
		public int User_Language = 1;
		public MainMenu BasisHauptMenue;
		/// <summary>
		/// SymbolSize is true while the window is minimized, and Speicherverwaltung leaves the
		/// field alone while it is set.
		/// </summary>
		public bool Pause_Aussetzen, SymbolSize;
	}
}

namespace CLS {
	public class CLIFES_GLOBALS {
		public ColorLIFESound ColorLIFESound;
		public DSOUND DSound = new DSOUND();
		/// <summary>
		/// Aktion is 2 after Rechnen, and 1 or 4 after Ausgabe; the status bar reports input mode
		/// only for 4. Schrittweite is the number of generations per Rechnen call.
		/// </summary>
		public int Aktion, ZellenAnz, Generation, ClGrafikklangInit, DS_Art = 1, Mindestzeit = 10, Schrittweite = 1;
		public int Grundfarbenzuwachs = 0x0A0604, Farbschrw_rot = 4, Farbschrw_gruen = 8, Farbschrw_blau = 4;
		public float Zellen_d = 10;
		/// <summary>
		/// GenNull true means input mode: Start clears it, and a resize or the end of a run sets it
		/// again. konstant, alternierend and ausgestorben describe how the last generation ended.
		/// </summary>
		public bool GenNull = true, Ausgabezwang = true, HzGenNull, AktGen, Ende, Grundfarben_fortlaufend, eine_Grundfarbe, konstant, alternierend, ausgestorben;
		public Point MausZellenPos;
		/// <summary>
		/// Index 0 is the background and index 2 + age colors a cell aged 1 to 256, which gives 259
		/// entries.
		/// </summary>
		public Color[] ZPalAnwender = new Color[259], ZellenPal;
	}

	public class DSOUND {
		public Device DS_Device = new Device();
		public bool DS_Ausg = true;
	}

	public static class CLIFES_TEXTE {
		public static string[,] ProjektTexte = { { "ColorLIFESound" } };
		public static string[,] MessageBoxTexte = { { "", "", "Nicht genug Speicher für das Zellenfeld." } };
	}

	public class CLIFES_PROCS {
		public StatusBar StatusBar;

		/// <summary>
		/// Treats entries 3 to 258 as 16 blocks of 16. Each block's first entry (3, 19, …, 243) is
		/// a base color and stays as it is. Entry base + k becomes that base plus k times each
		/// channel step, clamped at 255. With eine_Grundfarbe, every shade is built from entry 3
		/// instead. Example with steps 4, 8, 4: entry 21 = entry 19 + (8, 16, 8). Entries 0 to 3
		/// are never written.
		/// </summary>
		public void Schattierungen(Color[] Pal, bool eine_Grundfarbe, int rot, int gruen, int blau) {
			for(int i = 4; i < 259; i++) {
				int k = (i - 3) % 16;
				Color c = Pal[eine_Grundfarbe ? 3 : i - k];
				if(k != 0) Pal[i] = Color.FromArgb(Math.Min(c.R + k * rot, 255), Math.Min(c.G + k * gruen, 255), Math.Min(c.B + k * blau, 255));
			}
		}

		public void StatusBarText(int Felder, int Aktion, bool konstant, bool alternierend, bool ausgestorben, int Generation, int ZellenAnz, Point MausZellenPos, int Gestalten_Neu) {
			// Example: "Lauf Generation 1 Zellen 4 konstant"; only Aktion 4 shows "Eingabe".
			StatusBar.Text = ((Aktion == 4) ? "Eingabe" : "Lauf") + " Generation " + Generation + " Zellen " + ZellenAnz
				+ (konstant ? " konstant" : "") + (alternierend ? " alternierend" : "") + (ausgestorben ? " ausgestorben" : "");
		}
	}

	public class ColorLIFESound:Form {
		public BASIS_GLOBALS BGlobals = new BASIS_GLOBALS();
		public CLIFES_GLOBALS CLSGlobals = new CLIFES_GLOBALS();
		public CLIFES CLIFES_Objekt;
		public DARSTELLUNG Darstellung_Dialog;
		public StatusBar StatusBar = new StatusBar { BackColor = Color.White };
		private Timer Takt = new Timer { Interval = 10, Enabled = true };

		public ColorLIFESound() {
			CLSGlobals.ColorLIFESound = this;
			CLIFES_Objekt = new CLIFES(BGlobals, CLSGlobals);
			CLIFES_Objekt.CLSProcs = new CLIFES_PROCS { StatusBar = StatusBar };
			// Base color of block i is (15i, 120 - 5i, 255 - 15i), which runs from (0, 120, 255)
			// to (225, 45, 30).
			for(int i = 0; i < 16; i++) CLSGlobals.ZPalAnwender[3 + 16 * i] = Color.FromArgb(i * 15, 120 - i * 5, 255 - i * 15);
			CLIFES_Objekt.CLSProcs.Schattierungen(CLSGlobals.ZPalAnwender, false, CLSGlobals.Farbschrw_rot, CLSGlobals.Farbschrw_gruen, CLSGlobals.Farbschrw_blau);
			BackColor = CLSGlobals.ZPalAnwender[0] = Color.Black;
			// ZellenPal refers to the same array, so later changes to ZPalAnwender appear in
			// drawing and in the dialog preview.
			CLSGlobals.ZellenPal = CLSGlobals.ZPalAnwender;

			Text = CLIFES_TEXTE.ProjektTexte[BGlobals.User_Language - 1, 0];
			MenuItem Programm = new MenuItem("Programm");
			// Menu indices follow this order; the separator "-" takes index 3 and the handler
			// ignores it.
			foreach(string s in new[] { "Start", "Eingabe", "Darstellung...", "-", "Beenden" }) Programm.MenuItems.Add(s, ProgrammMenueOnClick);
			Menu = BGlobals.BasisHauptMenue = new MainMenu(new[] { Programm });
			Controls.Add(StatusBar);

			MouseDown += (o, e) => {
				// Divides pixels by the cell size. With size 10, a click at (25, 37) hits cell (2,
				// 3). Eingabe applies the click on a later step.
				CLSGlobals.MausZellenPos = new Point((int)(e.X / CLSGlobals.Zellen_d), (int)(e.Y / CLSGlobals.Zellen_d));
				CLIFES_Objekt.NeueEingabe = 1;
			};
			// Ausgabe draws through CreateGraphics outside Paint, so a Paint only requests a full
			// redraw.
			Paint += (o, e) => CLSGlobals.Ausgabezwang = true;
			Resize += (o, e) => BGlobals.SymbolSize = (WindowState == FormWindowState.Minimized);
			// Restarting the timer after CLifeS makes the 10 ms wait count from the end of each
			// step.
			Takt.Tick += (o, e) => { Takt.Stop(); CLIFES_Objekt.CLifeS(); Takt.Start(); };
		}

		public void ProgrammMenueOnClick(object sender, EventArgs e) {
			// Start clears GenNull so that runs proceed, and Eingabe sets it again. Darstellung
			// keeps at most one dialog; the field is cleared when the dialog closes, so the next
			// click creates a new one.
			switch(((MenuItem)sender).Index) {
				case 0: CLSGlobals.GenNull = false; break;
				case 1: CLSGlobals.GenNull = true; break;
				case 2:
					if(Darstellung_Dialog == null) (Darstellung_Dialog = new DARSTELLUNG(CLSGlobals)).FormClosed += (o, a) => Darstellung_Dialog = null;
					Darstellung_Dialog.Show(this);
					break;
				case 4: Close(); break;
			}
		}

		[STAThread]
		public static void Main() {
			Application.Run(new ColorLIFESound());
		}
	}

	public class DARSTELLUNG:Form {
		private readonly CLIFES_GLOBALS CLSGlobals;
		/// <summary>
		/// The minimum of 1 keeps Zellen_d from reaching zero in the pixel-to-cell divisions; the
		/// maximum is NumericUpDown's default of 100.
		/// </summary>
		public NumericUpDown Zellengroesse = new NumericUpDown { Minimum = 1 };
		public CheckBox Fortlaufend = new CheckBox { Text = "fortlaufend", Top = 30 };

		public DARSTELLUNG(CLIFES_GLOBALS CLifeSGlobals) {
			CLSGlobals = CLifeSGlobals;
			Controls.Add(Zellengroesse);
			Controls.Add(Fortlaufend);
			// Values are loaded before the handlers are attached, so filling the controls neither
			// writes back to the globals nor forces a redraw.
			Grafik_Init(true, false);
			Fortlaufend.Checked = CLSGlobals.Grundfarben_fortlaufend;
			Zellengroesse.ValueChanged += (o, e) => {
				// A new size changes the row and column counts that Speicherverwaltung computes.
				// For example, 20 on a client 100 pixels wide gives 5 columns.
				CLSGlobals.Zellen_d = (float)Zellengroesse.Value;
				CLSGlobals.Ausgabezwang = true;
			};
			Fortlaufend.CheckedChanged += (o, e) => CLSGlobals.Grundfarben_fortlaufend = Fortlaufend.Checked;
			Paint += (o, e) => { for(int i = 0; i < 259; i++) using(Pen p = new Pen(CLSGlobals.ZellenPal[i])) e.Graphics.DrawLine(p, i, 60, i, 80); };
		}

		public void Grafik_Init(bool Werte, bool Fokus) {
			Zellengroesse.Value = (decimal)CLSGlobals.Zellen_d;
		}

		public void Palette_Init(bool Werte, bool Fokus, bool Neu_zeichnen) {
			Invalidate();
		}
	}

	public class SPVW {
		private readonly BASIS_GLOBALS BGlobals;
		private readonly CLIFES_GLOBALS CLSGlobals;
		private readonly CLIFES C;
		/// <summary>
		/// The generation before the last computed one, used to detect period 2; it is set to null
		/// whenever the field is resized or edited.
		/// </summary>
		private short[] Vorher;
		public SecondaryBuffer Klangpuffer;

		public SPVW(BASIS_GLOBALS BasisGlobals, CLIFES_GLOBALS CLifeSGlobals) {
			BGlobals = BasisGlobals;
			CLSGlobals = CLifeSGlobals;
			// The cast throws InvalidCastException unless the object under construction is a
			// CLIFES, so SPVW works only as part of one.
			C = (CLIFES)this;
		}

		protected void Speicherverwaltung() {
			// A minimized form reports an empty client area, which would shrink the field to
			// nothing.
			if(BGlobals.SymbolSize) return;
			C.FZGrNeu = (Point)CLSGlobals.ColorLIFESound.ClientSize;
			// Counts only whole cells: a 100 x 100 client with cell size 10 gives 10 x 10.
			int Zeilen = (int)(C.FZGrNeu.Y / CLSGlobals.Zellen_d), Spalten = (int)(C.FZGrNeu.X / CLSGlobals.Zellen_d);
			// Unchanged dimensions keep the current cells; any change starts an empty field.
			if((Zeilen == C.MatrixZeilen) && (Spalten == C.MatrixSpalten)) return;
			try {
				// checked turns an overflowing product into an OverflowException, which is handled
				// like a failed allocation: Error is set and the old field and sizes stay.
				C.MatrixX = new short[checked(Zeilen * Spalten)];
			} catch {
				C.Error = true;
				return;
			}
			C.MatrixZeilen = Zeilen;
			C.MatrixSpalten = Spalten;
			// The new array is all zero, so the count resets and the program returns to input
			// mode. Vorher belongs to the old size, so it is dropped.
			CLSGlobals.ZellenAnz = 0;
			CLSGlobals.GenNull = true;
			Vorher = null;
			CLSGlobals.ColorLIFESound.Invalidate();
		}

		protected void Rechnen() {
			int Z = C.MatrixZeilen, S = C.MatrixSpalten;
			for(int n = 0; n < CLSGlobals.Schrittweite; n++) {
				// Each generation writes into a fresh zeroed array, so dead cells need no store.
				short[] Alt = C.MatrixX, Neu = C.MatrixX = new short[Alt.Length];
				CLSGlobals.ZellenAnz = 0;
				for(int i = 0; i < Alt.Length; i++) {
					// j walks a 3 x 3 block with row offset j / 3 - 1 and column offset j % 3 - 1.
					// Adding Z or S before % keeps the index non-negative, so on a 10 x 10 field
					// cell 0 also sees row 9 and column 9.
					int k = 0;
					// k counts the cell too
					for(int j = 0; j < 9; j++) if(Alt[(i / S + Z - 1 + j / 3) % Z * S + (i % S + S - 1 + j % 3) % S] != 0) k++;
					// Because k includes the cell itself, 3 means a birth or a live cell with two
					// neighbours, and 4 means a live cell with three. Live cells therefore survive
					// on 2 or 3 neighbours, and dead cells are born on exactly 3.
					if((k == 3) || ((k == 4) && (Alt[i] != 0))) {
						// The value is the cell's age: 1 at birth, plus one for each generation
						// survived. The cap of 256 keeps 2 + age inside the palette.
						Neu[i] = (short)Math.Min(Alt[i] + 1, 256);
						CLSGlobals.ZellenAnz++;
					}
				}
				CLSGlobals.Generation++;
				CLSGlobals.ausgestorben = (CLSGlobals.ZellenAnz == 0);
				// Gleich compares only live against dead, so a still life counts as konstant while
				// its ages still rise.
				CLSGlobals.konstant = Gleich(Neu, Alt);
				// Period 2: the new generation equals the one before Alt, as a blinker shows on
				// its second generation.
				CLSGlobals.alternierend = (!CLSGlobals.konstant) && (Vorher != null) && Gleich(Neu, Vorher);
				Vorher = Alt;
				// Any of these endings returns to input mode and skips the remaining Schrittweite
				// steps.
				if(CLSGlobals.konstant || CLSGlobals.alternierend || CLSGlobals.ausgestorben) {
					CLSGlobals.GenNull = true;
					CLSGlobals.ColorLIFESound.Invalidate();
					break;
				}
			}
			CLSGlobals.Aktion = 2;
		}

		private static bool Gleich(short[] A, short[] B) {
			for(int i = 0; i < A.Length; i++) if((A[i] != 0) != (B[i] != 0)) return false;
			return true;
		}

		protected void Ausgabe() {
			float d = CLSGlobals.Zellen_d;
			using(Graphics g = CLSGlobals.ColorLIFESound.CreateGraphics()) {
				g.Clear(CLSGlobals.ZellenPal[0]);
				// Each live cell is drawn as a square of side d - 1 at (column·d, row·d), which
				// leaves a 1-pixel grid. Its color is entry 2 + age, so age 1 uses base color 3.
				for(int i = 0; i < C.MatrixX.Length; i++)
					if(C.MatrixX[i] != 0) using(Brush b = new SolidBrush(CLSGlobals.ZellenPal[2 + C.MatrixX[i]])) g.FillRectangle(b, i % C.MatrixSpalten * d, i / C.MatrixSpalten * d, d - 1, d - 1);
			}
			CLSGlobals.Ausgabezwang = false;
			CLSGlobals.Aktion = CLSGlobals.GenNull ? 4 : 1;
		}

		protected void Eingabe() {
			Point P = CLSGlobals.MausZellenPos;
			// A pending click outside the field is not consumed.
			if((C.NeueEingabe == 0) || (P.X >= C.MatrixSpalten) || (P.Y >= C.MatrixZeilen)) return;
			int i = P.Y * C.MatrixSpalten + P.X;
			// A live cell of any age becomes dead, and a dead cell becomes age 1.
			C.MatrixX[i] = (short)((C.MatrixX[i] == 0) ? 1 : 0);
			// 2·v - 1 gives +1 for a cell that became live and -1 for one that was cleared.
			CLSGlobals.ZellenAnz += 2 * C.MatrixX[i] - 1;
			C.NeueEingabe = 0;
			// After an edit, period detection and the end flags start over.
			Vorher = null;
			CLSGlobals.konstant = CLSGlobals.alternierend = CLSGlobals.ausgestorben = false;
			CLSGlobals.ColorLIFESound.Invalidate();
		}

		/// <summary>
		/// On the init flag, builds a 0.1 s tone: 2205 mono 16-bit samples at 22050 Hz (4410 bytes
		/// at 44100 bytes per second), forming a sine of amplitude 8000 at 200 + 4·cells Hz with
		/// the count capped at 1000. For example, 3 cells give 212 Hz. The tone plays once. Later
		/// calls only poll it and clear ClKlangausgabe once it stops, so they need a buffer from an
		/// earlier init call.
		/// </summary>
		protected void Klangausgabe() {
			if(CLSGlobals.ClGrafikklangInit == 1) {
				short[] Ton = new short[2205];
				for(int i = 0; i < Ton.Length; i++) Ton[i] = (short)(8000 * Math.Sin(i * (200 + 4 * Math.Min(CLSGlobals.ZellenAnz, 1000)) * 2 * Math.PI / 22050));
				Klangpuffer = new SecondaryBuffer(new BufferDescription(new WaveFormat { Channels = 1, BitsPerSample = 16, BlockAlign = 2,
					SamplesPerSecond = 22050, AverageBytesPerSecond = 44100 }) { BufferBytes = 4410 }, CLSGlobals.DSound.DS_Device);
				Klangpuffer.Write(0, Ton, LockFlag.None);
				Klangpuffer.Play(0, BufferPlayFlags.Default);
			} else if(!Klangpuffer.Status.Playing) C.ClKlangausgabe = false;
		}
	}
}
