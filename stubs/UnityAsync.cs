// Stand-in for the UnityAsync package (not its code): Await.Until completes on the first frame, after
// Update, whose check finds the condition true; a condition that throws faults the task.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace UnityAsync
{
    public static class Await
    {
        public static Task Until(Func<bool> condition)
        {
            var source = new TaskCompletionSource<bool>();
            PlayerLoop.pollers.Add(() =>
            {
                try
                {
                    if (!condition()) return false;
                    source.SetResult(true);
                }
                catch (Exception e)
                {
                    source.SetException(e);
                }
                return true;
            });
            return source.Task;
        }
    }
}
