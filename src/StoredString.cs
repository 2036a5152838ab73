using System.IO;

namespace AT.Helpers
{
    /// <summary>
    /// Convenience class that holds a string value and the filename where it is stored, if any
    /// </summary>
    public class StoredString
    {
        /// <summary>
        /// The filename to store the value in
        /// </summary>
        public readonly string Filename;

        private string value = string.Empty;

        /// <summary>
        /// Constructs a new stored string based on a filename
        /// </summary>
        /// <param name="filename">Filename to store the string in</param>
        public StoredString(string filename)
        {
            Filename = filename;
            // When the file is missing, the value stays empty and no file is created until
            // SetValue is called.
            if (File.Exists(Filename)) value = File.ReadAllText(Filename);
        }

        /// <summary>
        /// Returns the stored value
        /// </summary>
        /// <returns>The current string value</returns>
        public string GetValue()
        {
            return value;
        }

        /// <summary>
        /// Sets a new value, writing it to the filename
        /// </summary>
        /// <param name="newValue">The new value</param>
        public void SetValue(string newValue)
        {
            // The file is written before the field is updated, so a failed write leaves the old
            // value in memory.
            File.WriteAllText(Filename, newValue);
            value = newValue;
        }
    }
}
