/*
 * Outcome of a task: Error holds any exception, IsNetworkError is true only for a WebException or
 * a subclass of it, and the generic form adds Result.
 */
using System;

namespace Teltenix.Moss.Models
{
    public class TaskResult
    {
        public Exception Error { get; set; }
        public bool IsNetworkError
        {
            get
            {
                return Error != null  && Error is System.Net.WebException;
            }
        }

    }

    public class TaskResult<TResult> : TaskResult
    {
        public TResult Result { get; set; }
    }
}
