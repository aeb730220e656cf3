/*
 * An editor window for the text and time fields of one recording's header, held in a single
 * RecFile. Open builds a RecFile for the model picked in the combo box and replaces the current
 * one only after Load succeeds. ShowFile copies the file's values into the controls, and WriteBack
 * copies edits back before any dirty check or save. Open, Save's callers and closing all pass
 * through AskToSave, which may run Save and keeps the user on the form if that save fails or is
 * cancelled.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RecEditor {
	class MainForm : Form {
		const string filter = "Recordings (*.rec)|*.rec|All files (*.*)|*.*";
		/// <summary>
		/// Starts as a RecFile with nothing loaded, so ShowFile and WriteBack have an object to
		/// check before the first Open.
		/// </summary>
		RecFile recFile = new RecFile((int)RecFileType.TOPFIELD_TF5000);
		ToolStripComboBox modelBox = new ToolStripComboBox();
		ToolStripMenuItem saveItem, saveAsItem;
		TableLayoutPanel fields = new TableLayoutPanel();
		TextBox serviceNameBox = new TextBox();
		TextBox nameBox = new TextBox();
		TextBox descriptionBox = new TextBox();
		TextBox extendedDescriptionBox = new TextBox();
		DateTimePicker startTimePicker = new DateTimePicker();
		DateTimePicker endTimePicker = new DateTimePicker();

		public MainForm() {
			ToolStripMenuItem fileMenu = new ToolStripMenuItem("&File");
			fileMenu.DropDownItems.Add("&Open...", null, delegate { Open(); });
			saveItem = (ToolStripMenuItem)fileMenu.DropDownItems.Add("&Save", null, delegate { Save(false); });
			saveAsItem = (ToolStripMenuItem)fileMenu.DropDownItems.Add("Save &As...", null, delegate { Save(true); });
			fileMenu.DropDownItems.Add("E&xit", null, delegate { Close(); });
			// The model chooses the header layout that Open reads.
			modelBox.DropDownStyle = ComboBoxStyle.DropDownList;
			modelBox.Width = 180;
			// The items are the enum values themselves, so Open can cast SelectedItem straight
			// back to RecFileType.
			foreach (RecFileType model in Enum.GetValues(typeof(RecFileType))) modelBox.Items.Add(model);
			modelBox.SelectedIndex = 0;
			MenuStrip menu = new MenuStrip();
			menu.Items.AddRange(new ToolStripItem[] { fileMenu, new ToolStripLabel("Model:"), modelBox });

			fields.Dock = DockStyle.Fill;
			fields.ColumnCount = 2;
			fields.ColumnStyles.Add(new ColumnStyle());
			// The label column sizes to its text and the control column takes all remaining width.
			fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			AddField("Service name", serviceNameBox);
			AddField("Name", nameBox);
			AddField("Description", descriptionBox);
			AddField("Extended description", extendedDescriptionBox);
			AddField("Start time", startTimePicker);
			AddField("End time", endTimePicker);
			// Keeps typed service names within the 24 characters that a saved file keeps, as the
			// tests check.
			serviceNameBox.MaxLength = 24;
			extendedDescriptionBox.Multiline = true;
			extendedDescriptionBox.ScrollBars = ScrollBars.Vertical;
			extendedDescriptionBox.Height = 160;
			startTimePicker.Format = endTimePicker.Format = DateTimePickerFormat.Custom;
			startTimePicker.CustomFormat = endTimePicker.CustomFormat = "yyyy-MM-dd HH:mm";

			// The fill panel is added before the menu so the menu docks first and the fields take
			// only the space below it.
			Controls.Add(fields);
			Controls.Add(menu);
			MainMenuStrip = menu;
			ClientSize = new Size(520, 340);
			// Nothing is loaded yet, so this sets the title and disables the fields and both save
			// items.
			ShowFile();
		}

		/// <summary>
		/// With two columns the panel fills row by row, so each label and its control share one
		/// row.
		/// </summary>
		void AddField(string caption, Control control) {
			Label label = new Label();
			label.Text = caption;
			label.AutoSize = true;
			label.Anchor = AnchorStyles.Left;
			control.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			fields.Controls.Add(label);
			fields.Controls.Add(control);
		}

		// Shows the file's values; the fields and Save wait for a loaded file.
		void ShowFile() {
			Text = recFile.FileTitle + " - RecEditor";
			bool loaded = recFile.FileName != null;
			fields.Enabled = saveItem.Enabled = saveAsItem.Enabled = loaded;
			if (!loaded) return;
			serviceNameBox.Text = recFile.ServiceName;
			nameBox.Text = recFile.Name;
			descriptionBox.Text = recFile.Description;
			extendedDescriptionBox.Text = recFile.ExtendedDescription;
			startTimePicker.Value = recFile.StartTime;
			endTimePicker.Value = recFile.EndTime;
		}

		// The setters mark the file dirty only on a real change.
		void WriteBack() {
			// Skipping this before a load leaves the placeholder file untouched by the empty
			// controls.
			if (recFile.FileName == null) return;
			recFile.ServiceName = serviceNameBox.Text;
			recFile.Name = nameBox.Text;
			recFile.Description = descriptionBox.Text;
			recFile.ExtendedDescription = extendedDescriptionBox.Text;
			recFile.StartTime = startTimePicker.Value;
			recFile.EndTime = endTimePicker.Value;
		}

		// Asks whether to save unsaved edits; false means stay.
		bool AskToSave() {
			// Edits still only in the controls must reach the file first, or IsDirty would miss
			// them.
			WriteBack();
			if (!recFile.IsDirty) return true;
			DialogResult answer = MessageBox.Show("Save changes to " + recFile.FileTitle + "?", Text, MessageBoxButtons.YesNoCancel);
			// A failed or cancelled save returns false, so the caller stays put.
			if (answer == DialogResult.Yes) return Save(false);
			return answer == DialogResult.No;
		}

		void Open() {
			if (!AskToSave()) return;
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = filter;
			if (dialog.ShowDialog(this) != DialogResult.OK) return;
			try {
				// Loading into a fresh object keeps the previous file and its display intact if
				// Load throws.
				RecFile file = new RecFile((int)(RecFileType)modelBox.SelectedItem);
				file.Load(dialog.FileName);
				recFile = file;
				ShowFile();
			} catch (Exception e) {
				ShowError(e);
			}
		}

		bool Save(bool saveAs) {
			WriteBack();
			try {
				if (saveAs) {
					SaveFileDialog dialog = new SaveFileDialog();
					dialog.Filter = filter;
					dialog.FileName = recFile.FileName;
					// Cancelling the dialog returns false, which AskToSave passes on, so closing
					// or opening stops.
					if (dialog.ShowDialog(this) != DialogResult.OK) return false;
					recFile.Save(dialog.FileName);
				} else {
					recFile.Save();
				}
			} catch (Exception e) {
				ShowError(e);
				return false;
			}
			// Refreshes the title, which changes after Save As writes to a new path.
			ShowFile();
			return true;
		}

		void ShowError(Exception e) {
			MessageBox.Show(e.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		protected override void OnFormClosing(FormClosingEventArgs e) {
			// Keeps the window open when the user cancels or the save fails.
			if (!AskToSave()) e.Cancel = true;
			base.OnFormClosing(e);
		}
	}
}
