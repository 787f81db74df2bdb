using System;
using System.Threading;
using Prinetix.ImagingSystem;

namespace Prinetix.CommandLib
{
    public delegate void CommandCompletedHandler(BaseCommand sender, ExecutionState execState);

    /// <summary>
    /// How a command ended: Error is null on success; Status tells whether it ran to the end or
    /// was stopped.
    /// </summary>
    public class ExecutionState
    {
        /// <summary>
        /// Cancelled: Stop was requested while a capture ran. Stopped: Stop ended a stepping
        /// command (focus calibration).
        /// </summary>
        public enum ExecutionStatus
        {
            Completed,
            Cancelled,
            Stopped
        }

        public ExecutionState(ExecutionStatus status, Exception error)
        {
            Status = status;
            Error = error;
        }

        public ExecutionStatus Status { get; private set; }
        public Exception Error { get; private set; }
    }

    /// <summary>
    /// A unit of work run by BaseImagingSystemViewModel.ExecuteCommand on its command thread.
    /// Completed is raised once, on that thread. Stop only requests the end; it may be called
    /// again, also after completion.
    /// </summary>
    public abstract class BaseCommand
    {
        private volatile bool _StopRequested;
        private volatile bool _Finished;
        private int _CompletedRaised;

        public event CommandCompletedHandler Completed;

        /// <summary>
        /// The imaging system running the command; set by ExecuteCommand.
        /// </summary>
        protected internal BaseImagingSystemViewModel Owner { get; internal set; }

        protected bool IsStopRequested
        {
            get { return _StopRequested; }
        }

        /// <summary>
        /// The status reported when Stop ended the command.
        /// </summary>
        protected virtual ExecutionState.ExecutionStatus StoppedStatus
        {
            get { return ExecutionState.ExecutionStatus.Cancelled; }
        }

        public void Stop()
        {
            if (_Finished)
                return;
            _StopRequested = true;
            OnStopRequested();
        }

        /// <summary>
        /// Called by Stop while the command runs, for example to abort an exposure.
        /// </summary>
        protected virtual void OnStopRequested()
        {
        }

        protected abstract void Execute();

        internal void Run()
        {
            Exception error = null;
            try
            {
                if (!_StopRequested)
                    Execute();
            }
            catch (Exception ex)
            {
                error = ex;
            }
            _Finished = true;
            var status = _StopRequested ? StoppedStatus : ExecutionState.ExecutionStatus.Completed;
            if (Interlocked.Exchange(ref _CompletedRaised, 1) == 0)
            {
                CommandCompletedHandler handler = Completed;
                if (handler != null)
                    handler(this, new ExecutionState(status, error));
            }
        }
    }
}
