namespace AldeVex.Tools
{
    /// <summary>
    /// Text console that can have text associated with it.
    /// </summary>
    public interface ITextConsole
    {
        /// <summary>
        /// Interactivity flag.
        /// </summary>
        bool Interactive { get; set; }

        /// <summary>
        /// Append the given text to the end of the console.
        /// </summary>
        /// <param name="text"></param>
        void AppendText(string text);

        /// <summary>
        /// Clear the console.
        /// </summary>
        void Clear();
    }

    /// <summary>
    /// Interface to buffered text consoles that can dump contents to files/streams
    /// </summary>
    public interface IBufferedTextConsole : ITextConsole
    {
        /// <summary>
        /// One overload writes to a named file and the other to a caller-supplied stream.
        /// </summary>
        void SaveText(string filename);

        /// <summary>
        /// The interface says nothing about whether the stream is left open afterwards.
        /// </summary>
        void SaveText(System.IO.Stream stream);

        /// <summary>
        /// Shows controls such as a cancel button or clear button
        /// </summary>
        bool ShowControls { get; set; }

        /// <summary>
        /// The maximum number of chars worth of text that can be displayed
        /// at a time.
        /// </summary>
        int MaxChars { get; set; }
    }
}
