using System;
using System.Linq;
using System.Threading;

namespace Utility
{
    /// <summary>
    /// This class contains the queue of debug output that can be output to the GUI
    /// </summary>
    public class DebugQueue
    {
        private const int MaxQueueSize = 8192;          // Max size of debug messages
        private const int MaxIDNQueueSize = 100;          // Max size of IDN messages
        public enum DiagDebugType { Status, Error, Diagnostic, StateMachine, Communications, Information };
        public enum DiagSource { GUI, Sequencer, ViewModel, Model, Hardware, Internal, Beckhoff, BeckhoffSimulation, PollLoop, Main, App };

        static DebugQueue _instance;       // Only one instance is allowed, per application

        readonly FixedSizedQueue<DebugInfo> _debugQueue;               // Background running queue for outputing debug messages
        readonly FixedSizedQueue<DebugInfo> _idnQueue;                 // Background running queue for IDN messages

        /// <summary>
        /// Add a new event, whenever there is debug content to view package
        /// </summary>
        public event DebugAddedDelegate DebugAddedEvent;
        public delegate void DebugAddedDelegate(object sender, DebugInfo e);

        /// <summary>
        /// This is where stuff gets navigated to and from make other
        /// classes use this specific one, since there is one queue
        /// </summary>
        public static DebugQueue Instance
        {
            get
            {
                // Created on first access. Every caller then shares these two queues.
                if (_instance == null)
                {
                    _instance = new DebugQueue();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Main constructor allowing us to setup the
        /// two data constructs
        /// </summary>
        private DebugQueue()
        {
            _debugQueue = new FixedSizedQueue<DebugInfo>(MaxQueueSize);
            _idnQueue = new FixedSizedQueue<DebugInfo>(MaxIDNQueueSize);
        }

        /// <summary>
        /// Add a message to an overall output queue which can be monitored
        /// by the main GUI Engine windows
        /// </summary>
        /// <param name="debugType">Error, or Status</param>
        /// <param name="source">Based on enum of system</param>
        /// <param name="subSection">sub subSection class diag tools</param>
        /// <param name="data">text to output</param>
        public void Add(DebugQueue.DiagDebugType debugType, DebugQueue.DiagSource source, 
            string subSection, 
            string data)
        {
            DebugInfo di = new DebugInfo();

            // Local time, not UTC.
            di.dt = DateTime.Now;
            di.debugType = debugType;
            di.source = source;
            di.subSection = subSection;
            // data must not be null. Trim runs before the try block, so its exception reaches the
            // caller.
            di.data = data.Trim();

            // Failures from enqueueing or starting the thread are ignored, and the caller is not
            // told.
            try
            {
                // The entry is queued before the thread starts, so a listener calling GetData
                // already sees it.
                _debugQueue.Enqueue(di);
                (new Thread(() =>
                {
                    // Each message raises the event on its own new thread, so listeners never run
                    // on the caller's thread, and events from quick successive calls can arrive in
                    // any order. A GUI handler has to marshal back to its own thread.
                    DebugAddedEvent?.Invoke(this, di);
                })).Start();
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Add a message to an overall output queue which can be monitored
        /// by the main GUI Engine windows
        /// </summary>
        /// <param name="debugType">Error, or Status</param>
        /// <param name="source">Based on enum of system</param>
        /// <param name="subSection">sub subSection class diag tools</param>
        /// <param name="data">text to output</param>
        public void AddIDN(DebugQueue.DiagDebugType debugType, DebugQueue.DiagSource source, string subSection, string data)
        {
            DebugInfo di = new DebugInfo();

            di.dt = DateTime.Now;
            di.debugType = debugType;
            di.source = source;
            di.subSection = subSection;
            // IDN text is kept untrimmed, unlike Add.
            di.data = data;

            try
            {
                _idnQueue.Enqueue(di);
                (new Thread(() =>
                {
                    // This is the same event Add raises, so a listener can only tell the two
                    // queues apart by the DebugInfo fields.
                    DebugAddedEvent?.Invoke(this, di);
                })).Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This function converts the entire contents of the queue out into
        /// an array of debug objects so that we can output the entire queue 
        /// quickly for debug tracking.
        /// </summary>
        /// <returns> the array of debug info</returns>
        public DebugInfo[] GetData()
        {
            // Holds only the general queue. IDN entries come from GetIDNData.
            DebugInfo[] result = _debugQueue.ToArray();
            return result;
        }

        /// <summary>
        /// This function converts the entire contents of the IDN queue out into
        /// an array of debug objects so that we can output the entire queue 
        /// quickly for debug tracking.
        /// </summary>
        /// <returns> the array of debug info</returns>
        public DebugInfo[] GetIDNData()
        {
            DebugInfo[] result = _idnQueue.ToArray();
            return result;
        }
    }
}
