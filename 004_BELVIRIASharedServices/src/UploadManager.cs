using BELVIRIA.Shared.Services.Interface;
using System.Threading.Tasks;

/// <summary>
/// 上传管理器
/// </summary>
public class UploadManager
{
    /// <summary>
    /// Holds uploads that are still running or have failed; each one removes itself when it succeeds.
    /// </summary>
    private readonly List<Task> _uploadTasks = new();

    public void AddUploadTask(Func<Task> uploadTask)
    {
        // Starts right away on the thread pool; the add follows, so a very fast task may try to
        // remove itself before it has been added.
        var task = Task.Run(uploadTask);
        lock (_uploadTasks) _uploadTasks.Add(task);
        // Runs only when the upload succeeds, so a failed one stays for the wait to report.
        task.ContinueWith(t => { lock (_uploadTasks) return _uploadTasks.Remove(task); }, TaskContinuationOptions.OnlyOnRanToCompletion);
    }



    public async Task WaitForAllUploadsAsync()
    {
        Task[] tasks;
        // Snapshot under the lock; uploads added after this point are not awaited.
        lock (_uploadTasks) tasks = _uploadTasks.ToArray();
        // Rethrows the first failure among the awaited uploads.
        await Task.WhenAll(tasks);
    }

}
