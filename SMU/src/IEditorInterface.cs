namespace SMU {
    /// <summary>
    /// A common interface for custom waveform editors.
    /// </summary>
    public interface IEditorInterface {

        /// <summary>
        /// True if the design has unsaved changes.
        /// </summary>
        bool HasChanges { get; }

        /// <summary>
        /// Resets the graph editor and creates a new design.
        /// </summary>
        void New();

        /// <summary>
        /// Loads a design from a file.
        /// </summary>
        /// <param name="filename">The filename of the file.</param>
        /// <param name="settings">The instrument settings.</param>
        void LoadFile(string filename, Instrument.GenericInstrument settings);

        /// <summary>
        /// Saves a design to a file.
        /// </summary>
        /// <param name="filename">The filename of the file.</param>
        void SaveFile(string filename);
    }
}
