namespace MPDisplay.Utils {
    using System;
    using System.IO;

    /// <summary>
    /// Writes one line per call, with the time and the level, to folder + name + ".log"; safe to
    /// call from several threads.
    /// </summary>
    public class MPD2_Log {
        private readonly object writeLock = new object();
        private string logFile;

        public void StartLogging(string folder, string name, bool append) {
            Directory.CreateDirectory(folder);
            lock(this.writeLock) {
                this.logFile = folder + name + ".log";
                if(!append) {
                    File.WriteAllText(this.logFile, string.Empty);
                }
            }
        }

        public void Info(string text) {
            this.Write("INFO", text);
        }

        public void Error(string text) {
            this.Write("ERROR", text);
        }

        private void Write(string level, string text) {
            lock(this.writeLock) {
                File.AppendAllText(this.logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + text + Environment.NewLine);
            }
        }
    }
}
