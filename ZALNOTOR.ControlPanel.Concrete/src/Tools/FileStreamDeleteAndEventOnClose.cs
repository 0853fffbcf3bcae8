/*
 * A read-only FileStream that the operating system deletes when it closes, and that runs a
 * caller-supplied action after closing; an exception from the action is printed to the console,
 * not rethrown.
 */
using System.IO;

namespace ZALNOTOR.ControlPanel.Concrete.Tools
{
    public class FileStreamDeleteAndEventOnClose : FileStream
    {
        private readonly Action onCloseAction;

        public FileStreamDeleteAndEventOnClose(string path, Action OnCloseAction) : base(path,FileMode.Open,FileAccess.Read,FileShare.Read,4096,FileOptions.DeleteOnClose)
        {
            this.onCloseAction = OnCloseAction;
        }

        protected override void Dispose(bool disposing)
        {
            // The base stream is disposed first so that the handle is closed and the file deleted
            // before the action runs, for example before its enclosing folder is removed. The
            // action runs only on Dispose, never from the finalizer path.
            base.Dispose(disposing);
            if (disposing)
            {
                try
                {
                    onCloseAction?.Invoke();
                }
                catch(Exception ex)
                {
                    Console.WriteLine(ex.Message ?? "");
                }
                
            }
        }
    }
}
