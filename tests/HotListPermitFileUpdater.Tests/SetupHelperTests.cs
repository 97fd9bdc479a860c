/*
 * Runs the installer placeholder action with console output captured, checking it succeeds, logs
 * its start message and rejects a null session.
 */
using System;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;
using SetupHelper;
using Xunit;

namespace HotListPermitFileUpdater.Tests
{
    public class SetupHelperTests
    {
        [Fact]
        public void PlaceHolderActionLogsAndSucceeds()
        {
            var log = new StringWriter();
            var console = Console.Out;
            // Console output is redirected to capture the log and restored in finally so later
            // tests keep the real console.
            Console.SetOut(log);
            try
            {
                Assert.Equal(ActionResult.Success, CustomActions.CustomActionPlaceHolder(new Session()));
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("Begin CustomActionPlaceHolder...", log.ToString());
            Assert.Throws<ArgumentNullException>(() => CustomActions.CustomActionPlaceHolder(null));
        }
    }
}
