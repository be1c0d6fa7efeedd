/*
 * Turns a raw integer status value into two flags: the bit worth 16 sets CmdExecutionError, the
 * bit worth 32 sets CmdError, and every other bit is ignored.
 */
namespace SMU.Model
{
    public class ESRStatus
    {
        public ESRStatus(int ESRValue)
        {
            if ((ESRValue & 16) == 16) CmdExecutionError = true;
            else CmdExecutionError = false;

            if ((ESRValue & 32) == 32) CmdError = true;
            else CmdError = false;
        }

        public bool CmdExecutionError { get; private set; }
        public bool CmdError { get; private set; }
    }
}
