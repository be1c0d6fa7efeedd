/*
 * Converts finished units, plus optional progress inside the current unit, into a whole percentage
 * sent to a BackgroundWorker. The caller sets a section total for the current unit, calls
 * IncrementSection per sub-step and Increment when the unit ends. Every call reports at once.
 */
using System.ComponentModel;

namespace SMU.Model
{
    public class ProgressReporter
    {
        private BackgroundWorker worker;
        private int total;
        private int current;

        private int sectionTotal;
        private int sectionCurrent;

        public ProgressReporter(BackgroundWorker worker, int total)
        {
            this.worker = worker;
            this.total = total;
            sectionTotal = 0;
        }

        public int Total { get => total; private set => total = value; }

        public int Current { get => current; private set => current = value; }

        public int SectionTotal { get => sectionTotal; private set => sectionTotal = value; }

        public int SectionCurrent { get => sectionCurrent; private set => sectionCurrent = value; }

        public void Increment()
        {
            // Section counters are cleared so the next unit starts at zero. SetSectionTotal must
            // be called again for it, or its sub-steps add nothing.
            sectionCurrent = 0;
            sectionTotal = 0;
            current++;
            CalculateAndSend();
        }

        public void IncrementSection()
        {
            sectionCurrent++;
            CalculateAndSend();
        }

        private void CalculateAndSend()
        {
            double sectionProgress = 0;
            // With no section total set, only whole units count toward the percentage.
            if (sectionTotal > 0)
            {
                sectionProgress = (double)sectionCurrent / sectionTotal;
            }
            // Example: total 4, current 1, section 2 of 5 gives (1 + 0.4) / 4 * 100 = 35, and the
            // cast to int truncates any fraction.
            double per = (current + sectionProgress) / total * 100;
            worker.ReportProgress((int)per);
        }

        public void SetSectionTotal(int sectionTotal)
        {
            SectionTotal = sectionTotal;
        }
    }
}
