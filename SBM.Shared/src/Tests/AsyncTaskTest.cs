/*
 * An inspector toggle starts an async chain that waits one second and then throws, showing how an
 * exception from an awaited Task comes out of an async void method.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace SBM.Shared.Tests
{
    public class AsyncTaskTest : MonoBehaviour
    {
        [SerializeField]
        private bool startTestTask;

        private void Update()
        {
            if (startTestTask)
            {
                startTestTask = false;
                TestTask();
            }
        }

        /// <summary>
        /// Being async void, nothing awaits this call, so the exception is not returned to Update.
        /// </summary>
        async private void TestTask()
        {
            await TestTaskAsync();
        }

        async private Task<bool> TestTaskAsync()
        {
            Debug.Log("Starting TaskAsync...");
            await Task.Delay(1000);
            throw new System.Exception("Testing throwing of exception inside async Task<bool>!");
        }
    }
}
