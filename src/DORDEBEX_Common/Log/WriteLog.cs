/*
 * Writes timed log lines to one text file per name, in a Log folder under the program's directory;
 * the folder is created whenever a logger is made.
 */
namespace DORDEBEX_Common.Log
{
    /// <summary>
    /// Appends timed lines to Log/{name}.txt beside the program.
    /// </summary>
    public class WriteLog
    {
        /// <summary>
        /// Static, so every logger, whatever its file, waits on the same lock, and only one line is
        /// written at a time in the process.
        /// </summary>
        private static readonly object FileLock = new object();
        private readonly string _path;

        private WriteLog(string name)
        {
            var folder = Path.Combine(AppContext.BaseDirectory, "Log");
            Directory.CreateDirectory(folder);
            _path = Path.Combine(folder, name + ".txt");
        }

        public static WriteLog GetLog(string name)
        {
            return new WriteLog(name);
        }

        public void Write(string content, string title)
        {
            lock (FileLock)
            {
                File.AppendAllText(_path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{title}] {content}{Environment.NewLine}");
            }
        }
    }
}
