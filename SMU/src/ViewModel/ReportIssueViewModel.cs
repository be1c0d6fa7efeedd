using MvvmDialogs.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using Utility;

namespace SMU.ViewModel.ReportLogHelpers
{
    /// <summary>
    /// Builds an issue report for the support team: the program and platform details, the
    /// identification log of the instruments and the debug log, saved to a text file the user
    /// picks.
    /// </summary>
    public static class ReportIssueViewModel
    {
        /// <summary>
        /// Asks for the report file through the dialog list, writes the report and tells the user
        /// where it went.
        /// </summary>
        public static void ReportIssue(IList<IDialogViewModel> dialogs)
        {
            var fd = new SaveFileDialogViewModel
            {
                Title = "Save issue report as ...",
                Filter = "Text File (.TXT)|*.TXT",
                FileName = $"SMU Issue Report {DateTime.Now:yyyy-MM-dd HHmmss}.txt"
            };
            if (!fd.Show(dialogs))
            {
                return;
            }
            try
            {
                File.WriteAllText(fd.FileName, BuildReport(), Encoding.UTF8);
                new MessageBoxViewModel("Report saved to:\r\n" + fd.FileName, "Generate Report") { Buttons = MessageBoxButton.OK, Image = MessageBoxImage.Information }.Show(dialogs);
            }
            catch (Exception e)
            {
                DebugQueue.Instance.Add(DebugQueue.DiagDebugType.Error, DebugQueue.DiagSource.GUI, nameof(ReportIssue), "Report failed : " + e.Message);
                new MessageBoxViewModel("Error writing report:\r\n" + e.Message, "Generate Report") { Buttons = MessageBoxButton.OK, Image = MessageBoxImage.Error }.Show(dialogs);
            }
        }

        /// <summary>
        /// The report text: a header, then the IDN log and the debug log, oldest entry first, one
        /// entry a line.
        /// </summary>
        private static string BuildReport()
        {
            StringBuilder sb = new StringBuilder();
            var assembly = System.Reflection.Assembly.GetEntryAssembly()?.GetName();
            sb.AppendLine("SMU Issue Report");
            sb.AppendLine($"Created: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            if (assembly != null)
            {
                sb.AppendLine($"Program: {assembly.Name} {assembly.Version}");
            }
            sb.AppendLine("OS: " + System.Runtime.InteropServices.RuntimeInformation.OSDescription);
            sb.AppendLine(".Net Versions:");
            sb.Append(HardwareDetails.GetNetCoreVersions().Replace("\n", Environment.NewLine));
            sb.AppendLine();
            sb.AppendLine("[IDN Log]");
            foreach (DebugInfo di in DebugQueue.Instance.GetIDNData())
            {
                AppendEntry(sb, di);
            }
            sb.AppendLine();
            sb.AppendLine("[Debug Log]");
            foreach (DebugInfo di in DebugQueue.Instance.GetData())
            {
                AppendEntry(sb, di);
            }
            return sb.ToString();
        }

        private static void AppendEntry(StringBuilder sb, DebugInfo di)
        {
            sb.AppendLine($"{di.dt:yyyy-MM-dd HH:mm:ss.fff}\t{di.debugType}\t{di.source}\t{di.subSection}\t{di.data}");
        }
    }
}
