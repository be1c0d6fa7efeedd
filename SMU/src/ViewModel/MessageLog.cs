/*
 * Records a log entry as its text, time stamp and message count. The setters only assign the
 * fields and raise no change notification, so bindings do not update when a value changes.
 */
using System;
using SMU.Model;
using Instrument;
using MvvmHelper;
using SMU.ViewModel.Sequence;

namespace SMU.ViewModel
{
    public class MessageLog : ObservableObject
    {
        #region Properties
        private string message;
        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        private DateTime timestamp;
        public DateTime Timestamp
        {
            get { return timestamp; }
            set { timestamp = value; }
        }

        private int msgCount;
        public int MsgCount
        {
            get { return msgCount; }
            set { msgCount = value; }
        }
        #endregion
    }
}
