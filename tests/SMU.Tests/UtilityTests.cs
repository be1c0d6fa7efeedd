/*
 * Tests the DebugQueue singleton and the TimeOutMS timer. The queue is shared across the whole
 * process, so each test tags its entries with a fresh GUID and searches for that marker rather
 * than counting entries.
 */
using Utility;
using Xunit;

namespace SMU.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void AddTrimsAndQueuesWhileAddIDNUsesItsOwnQueue()
        {
            string marker = Guid.NewGuid().ToString();
            // Add trims the surrounding spaces and CR LF, so the stored data equals the marker.
            DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Communications, DebugQueue.DiagSource.PollLoop, "sub", "  " + marker + " \r\n");
            // AddIDN keeps the leading space and writes only to the IDN queue, which the asserts
            // below confirm.
            DebugQueue.Instance.AddIDN(DebugQueue.DiagDebugType.Information, DebugQueue.DiagSource.Main, "idn", " idn" + marker);

            DebugInfo info = Assert.Single(DebugQueue.Instance.GetData(), d => d.data.Contains(marker));
            Assert.Equal(marker, info.data);
            Assert.Equal(DebugQueue.DiagSource.PollLoop, info.source);
            Assert.Equal("sub", info.subSection);
            Assert.DoesNotContain(DebugQueue.Instance.GetData(), d => d.data.Contains("idn" + marker));
            Assert.Contains(DebugQueue.Instance.GetIDNData(), d => d.data == " idn" + marker);
            Assert.DoesNotContain(DebugQueue.Instance.GetIDNData(), d => d.data.Contains(" " + marker));
        }

        [Fact]
        public void QueueBoundDropsTheOldest()
        {
            string marker = Guid.NewGuid().ToString();
            // This adds 101 entries; the queue holds at most 100, so #0 is dropped and #100 is
            // kept.
            for (int i = 0; i <= 100; i++)
            {
                DebugQueue.Instance.AddIDN(DebugQueue.DiagDebugType.Status, DebugQueue.DiagSource.App, "idn", marker + "#" + i);
            }

            DebugInfo[] idn = DebugQueue.Instance.GetIDNData();
            Assert.True(idn.Length <= 100);
            Assert.DoesNotContain(idn, d => d.data == marker + "#0");
            Assert.Contains(idn, d => d.data == marker + "#100");
        }

        [Fact]
        public void TimeOutMSTimesOutOnlyAfterItsLimit()
        {
            var timer = new TimeOutMS();
            timer.Start(60000);
            Assert.False(timer.HasTimedOut());
            Assert.False(timer.TimePassedMS(60000));

            // Calling Start again restarts the timer with a 20 ms limit, and the 40 ms sleep
            // leaves a margin.
            timer.Start(20);
            Thread.Sleep(40);
            Assert.True(timer.HasTimedOut());
            Assert.True(timer.TimePassedMS(20));
            // Without an argument, TimePassedMS returns the elapsed milliseconds.
            Assert.True(timer.TimePassedMS() >= 20);
        }
    }
}
