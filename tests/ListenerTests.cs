/*
 * Starts copies of the programs as separate processes, passes SignatureListening.exe a link on its
 * command line and reads the logs it and the client write under the home's QuasaTo folder. Each
 * test kills every process started from the copied folder at the end, even when an assertion
 * fails.
 */
using System.IO;
using Xunit;

namespace Tests
{
    public class ListenerTests
    {
        [Fact]
        public void LinkStartsTheClientWithTheUuid()
        {
            string home;
            string app = TestSupport.CopyPrograms(out home);
            try
            {
                // The link is one quoted argument; its %20 is decoded, so the uuid "0f8e-doc%2042"
                // arrives as "0f8e-doc 42".
                var listener = TestSupport.Start(Path.Combine(app, "SignatureListening.exe"), "\"okmsign://sign?uuid=0f8e-doc%2042\"");
                // The listener ends by itself after handing the uuid on.
                Assert.True(listener.WaitForExit(60000));
                string log = File.ReadAllText(Path.Combine(home, "QuasaTo", "SignatureListening.log"));
                Assert.Contains("Uuid= 0f8e-doc 42", log);
                // The listener creates the OKMScanStation folder under QuasaTo.
                Assert.True(Directory.Exists(Path.Combine(home, "QuasaTo", "OKMScanStation")));
                // The client starts as its own process, so its log is waited on until the decoded
                // uuid appears.
                string clientLog = TestSupport.WaitFor(Path.Combine(home, "QuasaTo", "DigitalSignature.log"), "uuid= 0f8e-doc 42");
                Assert.Contains("Program (start): uuid= 0f8e-doc 42", clientLog);
            }
            finally
            {
                TestSupport.KillAll(app);
            }
        }

        [Theory]
        [InlineData("\"not a link\"")]
        public void BadLinkShowsTheErrorAndStartsNothing(string link)
        {
            string home;
            string app = TestSupport.CopyPrograms(out home);
            try
            {
                var listener = TestSupport.Start(Path.Combine(app, "SignatureListening.exe"), link);
                string log = TestSupport.WaitFor(Path.Combine(home, "QuasaTo", "SignatureListening.log"), "ERROR");
                Assert.Contains("ERROR", log);
                // The message box keeps the listener open until the user answers it.
                Assert.False(listener.HasExited);
                // No client log means the client was never started.
                Assert.False(File.Exists(Path.Combine(home, "QuasaTo", "DigitalSignature.log")));
            }
            finally
            {
                TestSupport.KillAll(app);
            }
        }
    }
}
