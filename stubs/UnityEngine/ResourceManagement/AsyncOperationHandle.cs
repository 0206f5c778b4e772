// Stand-in for Unity Addressables' AsyncOperationHandle<T>: wraps the task that loads an asset.
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public partial struct AsyncOperationHandle<TObject>
    {
        public AsyncOperationHandle(Task<TObject> task) { Task = task; }

        public Task<TObject> Task { get; }
        public bool IsDone => Task != null && Task.IsCompleted;
        public TObject Result => IsDone ? Task.Result : default;
    }
}
