namespace Ashita.Model
{
    /// <summary>
    /// A unit of work run by a worker thread, with its progress.
    /// </summary>
    public abstract class BaseTask : NotifiableModel
    {
        protected BaseTask(object thread)
        {
            Thread = thread;
        }

        public abstract void DoTask();

        public object Thread
        {
            get { return Get<object>("Thread"); }
            private set { Set("Thread", value); }
        }

        public float Progress
        {
            get { return Get<float>("Progress"); }
            set { Set("Progress", value); }
        }

        public float ProgressTotal
        {
            get { return Get<float>("ProgressTotal"); }
            set { Set("ProgressTotal", value); }
        }
    }
}
