namespace RecEditor {
	/// <summary>
	/// The recorder models. The value chooses the header layout that RecHeader reads and writes.
	/// </summary>
	public enum RecFileType {
		TOPFIELD_TF5000,
		TOSHIBA_HDDVR3000
	}
}
