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
    public sealed class SingleSignFile : ISingleSignStore, IObservableSingleSignStore
    {
        private readonly string path;
        private FileSystemWatcher watcher;
        private EventHandler changed;

        public SingleSignFile(string path)
        {
            this.path = Path.GetFullPath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(this.path));
        }

        /// <summary>
        /// The file is watched from the first subscription on, since each watcher holds one of the
        /// few inotify instances a user may have.
        /// </summary>
        public event EventHandler Changed
        {
            add
            {
                this.watcher ??= this.Watch();
                this.changed += value;
            }

            remove
            {
                this.changed -= value;
            }
        }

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

        /// <summary>
        /// Written beside the record and moved over it, so a reader never sees half a record.
        /// </summary>
        private void Write(SingleSignInfo info)
        {
            string next = $"{this.path}.{Guid.NewGuid():N}";
            File.WriteAllText(next, JsonSerializer.Serialize(info));
            File.Move(next, this.path, overwrite: true);
        }

        private FileSystemWatcher Watch()
        {
            var fileWatcher = new FileSystemWatcher(Path.GetDirectoryName(this.path), Path.GetFileName(this.path));
            fileWatcher.Changed += this.OnFileChanged;
            fileWatcher.Created += this.OnFileChanged;
            fileWatcher.Deleted += this.OnFileChanged;
            fileWatcher.Renamed += this.OnFileChanged;
            fileWatcher.EnableRaisingEvents = true;
            return fileWatcher;
        }

        private void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            this.changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
