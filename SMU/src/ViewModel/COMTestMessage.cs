/*
 * Holds a message type label together with its text; both values are fixed by the constructor and
 * are read-only afterwards.
 */
namespace SMU.ViewModel
{
    class COMTestMessage
    {
        #region Properties
        public string MsgType { get; private set; }
        public string Message { get; private set; }
        #endregion

        #region Constructor
        public COMTestMessage(string type, string message)
        {
            MsgType = type;
            Message = message;
        }
        #endregion
    }
}
