/*
 * Drives one step of a cellular simulation each time CLifeS is called, using CLSGlobals.Aktion as
 * the state code: 1 and 3 compute (Rechnen), 2 draws (Ausgabe), 4 takes input (Eingabe), and 10
 * waits. The Eing flag marks that the previous stage has finished, so a new stage can be chosen.
 * When a compute step ends and DirectSound output is enabled, sound is played on the next call
 * before anything else. After the state switch, the user palette may be cycled and the status bar
 * refreshed. AktionAlt keeps the previous state so that state changes can be detected.
 */
using System;
using System.Drawing;
using System.Media;
using Microsoft.DirectX.DirectSound;
using System.Windows.Forms;

using zenraTra;

namespace CLS {
	[CLSCompliant(true)]
	public class CLIFES:SPVW {
		private readonly BASIS_GLOBALS BGlobals;
		private readonly CLIFES_GLOBALS CLSGlobals;
		public CLIFES_PROCS CLSProcs;

		private int Systemzeit, Wartezeit;
		private int AktionAlt;
		private float HzZellen_d;
		private bool Eing;

		public int MatrixZeilen, MatrixSpalten;
		public int EbZ, LbZ, EbS, LbS;
		public short[] MatrixX;
		public int[] ZproZ, ZproS;
		public bool Error;
		public Point FZGrNeu;

		public int Transfer, NeueEingabe;
		public int Gen_0_Eing;
		public int Gestalten_Neu;

		public bool ClKlangausgabe, Neue_Positionen;
		public bool Neuer_Klangtakt;
		public int Klangtakt;

		public CLIFES(BASIS_GLOBALS BasisGlobals, CLIFES_GLOBALS CLifeSGlobals):base(BasisGlobals, CLifeSGlobals) {
			BGlobals = BasisGlobals;
			CLSGlobals = CLifeSGlobals;

			// Starting with Eing true lets the first call choose a stage at once.
			Eing = true;
			MatrixZeilen = MatrixSpalten = 0;
			EbZ = EbS = LbZ = LbS = 0;
			MatrixX = null;
			ZproZ = ZproS = null;
		}

		public void CLifeS() {

			// Sound queued by the previous compute step goes first; unless output is forced, the
			// call ends after it.
			if((ClKlangausgabe) && (CLSGlobals.ZellenAnz > 0)) {

				Klangausgabe();
				CLSGlobals.ClGrafikklangInit = 0;
				if((ClKlangausgabe) && (!CLSGlobals.Ausgabezwang)) return;
			}

			if(((Eing) && ((CLSGlobals.Ausgabezwang) || (CLSGlobals.Aktion == 2))) ||
				((CLSGlobals.Ausgabezwang) && (CLSGlobals.Aktion != 1) && (CLSGlobals.Aktion != 3)) ||
				(CLSGlobals.HzGenNull)) {

				// Memory is managed again whenever forced output, a draw request or a
				// generation-zero reset applies.
				Speicherverwaltung();

				// User_Language is 1-based, so 1 is subtracted to get the text row.
				if(Error) {
					SystemSounds.Exclamation.Play();
					MessageBox.Show(CLIFES_TEXTE.MessageBoxTexte[BGlobals.User_Language-1, 2], CLIFES_TEXTE.ProjektTexte[BGlobals.User_Language-1, 0], MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
					CLSGlobals.GenNull = false;
					CLSGlobals.ColorLIFESound.ProgrammMenueOnClick(BGlobals.BasisHauptMenue.MenuItems[0].MenuItems[4], new EventArgs());
					return;
				}

				// HzZellen_d caches the last cell size, so the graphics are re-initialised only
				// when it changes.
				if((CLSGlobals.Zellen_d != HzZellen_d) && (CLSGlobals.ColorLIFESound.Darstellung_Dialog != null)) {
					CLSGlobals.ColorLIFESound.Darstellung_Dialog.Grafik_Init(true, false);
					HzZellen_d = CLSGlobals.Zellen_d;
				}

				if(CLSGlobals.Ausgabezwang) {
					CLSGlobals.ColorLIFESound.BackColor = CLSGlobals.ZellenPal[0];
					CLSGlobals.Aktion = 2;
				}
			}

			if((CLSGlobals.GenNull) || ((CLSGlobals.AktGen) && (Eing)) || (CLSGlobals.Aktion == 2)) {

				// With living cells and no reset pending, forced output or state 3 leads to
				// drawing; otherwise control falls back to input (state 4).
				if(CLSGlobals.ZellenAnz > 0 && !CLSGlobals.HzGenNull) {
					if(CLSGlobals.Ausgabezwang || CLSGlobals.Aktion == 2 || CLSGlobals.Aktion == 3) {

						if((CLSGlobals.AktGen) && (Eing)) CLSGlobals.Ausgabezwang = true;
						CLSGlobals.Aktion = 2;

					} else {

						BGlobals.Pause_Aussetzen = false;
						CLSGlobals.Aktion = 4;
					}

				} else {

					BGlobals.Pause_Aussetzen = false;
					CLSGlobals.Aktion = 4;
				}

			} else {

				// TickCount is in milliseconds, so dividing by 10 gives Wartezeit in 10 ms units
				// since the last draw finished.
				if((Eing) && (CLSGlobals.Aktion != 3)) Wartezeit = (Environment.TickCount - Systemzeit) / 10;

				// State 10 runs no stage, so the call idles until Mindestzeit has passed or Ende
				// is cleared.
				if(((Eing) && (CLSGlobals.Ende)) ||
					((Eing) && (CLSGlobals.Aktion != 3) &&
					(Wartezeit < CLSGlobals.Mindestzeit))) {

					CLSGlobals.Aktion = 10;

				} else {
					CLSGlobals.Aktion = 1;
				}
			}

			switch(CLSGlobals.Aktion) {

				case 1:
				case 3:

					Eing = false;
					// A step width of 0 skips computing and goes straight to drawing.
					if(CLSGlobals.Schrittweite != 0) Rechnen(); else CLSGlobals.Aktion = 2;
					if(CLSGlobals.Aktion == 2) Eing = true;
					break;

				case 2:

					Eing = false;
					Ausgabe();
					// Eing is set again only once Ausgabe has moved the state on; a fresh compute
					// cycle also restarts the wait clock.
					if((CLSGlobals.Aktion == 1) || (CLSGlobals.Aktion == 3) || (CLSGlobals.Aktion == 4)) {
						Eing = true;
						if(CLSGlobals.Aktion == 1) Systemzeit = Environment.TickCount;
					}
					break;

				case 4:

					if(!BGlobals.SymbolSize || ((Gestalten_Neu & 128) != 0)) Eingabe();
					break;
			}

			// Sound is only queued here and plays at the start of the next call.
			if(((Eing) && (CLSGlobals.Aktion == 1)) && (CLSGlobals.DSound.DS_Ausg) && (CLSGlobals.DS_Art != 0)) {
				ClKlangausgabe = true;
				CLSGlobals.ClGrafikklangInit = 1;
			} else {
				ClKlangausgabe = false;
			}

			if((Eing) && CLSGlobals.Grundfarben_fortlaufend && (CLSGlobals.ZellenPal == CLSGlobals.ZPalAnwender) && (CLSGlobals.Aktion == 2)) {
				int i, n, o, p, q, r;

				// Sixteen base colours are touched, at indices 3, 19, …, 243. The bytes of
				// Grundfarbenzuwachs are added per channel and masked, so each channel wraps
				// around. For example, R 250 + 10 gives 4.
				for(i = 3; i < 259; i += 16) {
					p = (CLSGlobals.Grundfarbenzuwachs >> 16) & 255;
					q = (CLSGlobals.Grundfarbenzuwachs >> 8) & 255;
					r = CLSGlobals.Grundfarbenzuwachs & 255;

					int m = (((CLSGlobals.ZPalAnwender[i].R + p) << 16) & 0x00FF0000);
					n = (((CLSGlobals.ZPalAnwender[i].G + q) << 8) & 0x0000FF00);
					o = ((CLSGlobals.ZPalAnwender[i].B + r) & 0x000000FF);
					m |= n | o;
					m |= (CLSGlobals.ZPalAnwender[i].A << 24);
					CLSGlobals.ZPalAnwender[i] = Color.FromArgb(m);
				}

				// The shades between the base colours are rebuilt from the changed entries.
				CLSProcs.Schattierungen(CLSGlobals.ZPalAnwender, CLSGlobals.eine_Grundfarbe, CLSGlobals.Farbschrw_rot, CLSGlobals.Farbschrw_gruen, CLSGlobals.Farbschrw_blau);

				if(CLSGlobals.ColorLIFESound.Darstellung_Dialog != null) {
					CLSGlobals.ColorLIFESound.Darstellung_Dialog.Palette_Init(false, false, true);
				}
			}

			// && binds tighter than ||. The status bar updates on entering state 4 with cells
			// present, or on leaving state 4 when AktGen is off.
			if((CLSGlobals.Aktion == 4) && (AktionAlt != 4) && (CLSGlobals.ZellenAnz > 0) || (AktionAlt == 4) && (CLSGlobals.Aktion != 4) && (!CLSGlobals.AktGen)) {

				CLSProcs.StatusBarText(0xFFFF, CLSGlobals.Aktion, CLSGlobals.konstant, CLSGlobals.alternierend, CLSGlobals.ausgestorben, CLSGlobals.Generation, CLSGlobals.ZellenAnz, CLSGlobals.MausZellenPos, Gestalten_Neu);

				// Bits 0x40 and 0x20 are cleared only after the status bar has been refreshed.
				Gestalten_Neu &= ~0x0040;
				Gestalten_Neu &= ~0x0020;
			}

			AktionAlt = CLSGlobals.Aktion;
		}
	}
}
