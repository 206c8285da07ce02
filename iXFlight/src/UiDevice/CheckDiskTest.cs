/*
 * Runs the Windows chkdsk tool on one drive after another in a background task and turns the exit
 * codes into a pre-flight pass or fail. StartTest walks the drive list given to the constructor
 * and calls StartCheckDisc for each ready drive. It collects drive names into a failed string and
 * a passed string. ResultText is overwritten as the run goes on, including with each line chkdsk
 * prints, so it shows live progress before the final summary replaces it.
 */
namespace iXFlight.UiDevice
{
    using iXFlight.UiPreFlight.ChecklistItems;
    using P1Infrastructure.Logging;

    internal class CheckDiskTest : PreFlightTestBase
    {
        private IList<System.IO.DriveInfo> _drives;

        public CheckDiskTest(IList<System.IO.DriveInfo> drives, string name, string description,
            ICheckListItem parent, uint severity = 1) : base(name, description, parent, severity)
        {
            _drives = drives;
        }

        public override Task StartTest()
        {
            Result = IPreFlightTest.TestResult.Unknown;
            ResultText = "Running Check Disk...";
            return Task.Factory.StartNew(() =>
                {
                    string failed = "", passed = "";

                    foreach (var d in _drives)
                    {
                        // Drives that are not ready go into neither list, so if no drive is ready
                        // the test still passes, with an empty drive list in its text.
                        if (d.IsReady == false)
                        {
                            Logger.LogDebug("CHKDSK skipping " + d.Name + " because is not ready");
                            continue;
                        }

                        ResultText = "Running Check Disk on " + d.Name;
                        // Any positive exit code fails the drive; the value 10 that StartCheckDisc
                        // returns after an exception also lands here.
                        if (StartCheckDisc(d.Name) > 0)
                        {
                            failed += d.Name + " ";
                            ResultText = "Check Disk failed on " + d.Name;
                        }
                        else
                            passed += d.Name + " ";
                    }

                    if (failed != "")
                    {
                        ResultText = "Check Disk failed on " + failed;
                        Result = IPreFlightTest.TestResult.Fail;
                    }
                    else
                    {
                        Result = IPreFlightTest.TestResult.Pass;
                        ResultText = "Successfully ran Check Disk on " + passed;
                    }
                });
        }

        private int StartCheckDisc(string drive)
        {
            var psi = new System.Diagnostics.ProcessStartInfo();
            var p = new System.Diagnostics.Process();
            psi.CreateNoWindow = true;
            psi.RedirectStandardInput = true;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;

            psi.FileName = "chkdsk.exe";
            // Only the first character of the drive name is used, so a root such as "C:\" becomes
            // the argument "C:".
            psi.Arguments = $"{drive[0]}:";
            p.StartInfo = psi;

            p.OutputDataReceived += Outputhandler;
            void Outputhandler(object sender, System.Diagnostics.DataReceivedEventArgs args)
            {
                ResultText = args.Data;
                Logger.LogDebug("CHKDSK " + drive + ": " + ResultText);
            }

            try
            {
                p.Start();
                p.BeginOutputReadLine();
                // Waits up to 600000 ms. If chkdsk is still running after that, reading ExitCode
                // throws, and the catch below returns 10.
                p.WaitForExit(600000); // 10 minutes
                p.OutputDataReceived -= Outputhandler;
                return p.ExitCode;
            }
            catch (Exception e)
            {
                Logger.LogError("CheckDiskTest: failed running CHKDSK. " + e.Message);
            }
            return 10;
        }
    }
}
