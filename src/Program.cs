/*
 * Runs MainForm with visual styles on the STA thread WinForms needs.
 */
using System;
using System.Windows.Forms;

namespace RecEditor {
	static class Program {
		[STAThread]
		static void Main() {
			Application.EnableVisualStyles();
			Application.Run(new MainForm());
		}
	}
}
