// Stand-in: the single sign-on record the sibling apps share, from the outside QuareFen.MSConnect
// and QuareFen.Windows.SingleSign libraries: one file at a path its creator gives, watched so that
// a change from any process raises Changed.
using System.Text.Json;
using OfficeSuite.MSConnect.Data;
using QuareFen.MSConnect.SingleSign;

namespace QuareFen.Windows.SingleSign
{
    /// <summary>
    /// The completion saves through ISingleSignStore; single sign-on reads through
    /// IObservableSingleSignStore.
    /// </summary>
    public sealed class SingleSignFile : ISingleSignStore, IObservableSingleSignStore, IDisposable
    {
        private readonly string path;
        private readonly FileSystemWatcher watcher;

        public SingleSignFile(string path)
        {
            this.path = Path.GetFullPath(path);
            string folder = Path.GetDirectoryName(this.path);
            Directory.CreateDirectory(folder);

            this.watcher = new FileSystemWatcher(folder, Path.GetFileName(this.path));
            this.watcher.Changed += this.OnFileChanged;
            this.watcher.Created += this.OnFileChanged;
            this.watcher.Deleted += this.OnFileChanged;
            this.watcher.Renamed += this.OnFileChanged;
            this.watcher.EnableRaisingEvents = true;
        }

        public event EventHandler Changed;

        public void Save(string accountId, string token, LoginKind kind)
        {
            this.Write(new SingleSignInfo(accountId, token, kind));
        }

        public void UpdateToken(string token, string accountId, LoginKind kind)
        {
            this.Write(new SingleSignInfo(accountId, token, kind));
        }

        public SingleSignInfo Read()
        {
            try
            {
                return JsonSerializer.Deserialize<SingleSignInfo>(File.ReadAllText(this.path));
            }
            catch (FileNotFoundException)
            {
                return null;
            }
        }

        public void Clear()
        {
            File.Delete(this.path);
        }

        public void Dispose()
        {
            this.watcher.Dispose();
        }

        /// <summary>
        /// Written beside the record and moved over it, so a reader never sees half a record.
        /// </summary>
        private void Write(SingleSignInfo info)
        {
            string next = $"{this.path}.{Guid.NewGuid():N}";
            File.WriteAllText(next, JsonSerializer.Serialize(info));
            File.Move(next, this.path, overwrite: true);
        }

        private void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            this.Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
