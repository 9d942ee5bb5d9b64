using System;
using System.Threading.Tasks;

namespace Net.Shared.Property
{
    /// <summary>
    /// A bindable task result: Result holds the loading value until the task ends, then its result
    /// or, when it failed, the error value.
    /// </summary>
    public class NotifyTaskCompletion<T> : NotifyProperty
    {
        public T Result { get; private set; }

        public NotifyTaskCompletion(Task<T> task, T loadingValue = default(T), T errorValue = default(T))
        {
            Result = loadingValue;
            Watch(task, errorValue);
        }

        private async void Watch(Task<T> task, T errorValue)
        {
            try
            {
                Result = await task;
            }
            catch (Exception ex)
            {
                Helpers.Messager.LogWarn("[TASK]", ex, null);
                Result = errorValue;
            }
            OnPropertyChanged(nameof(Result));
        }
    }
}
