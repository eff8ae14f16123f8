using System;
using System.IO;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.Acrobat;
using Plugins.FileExplorer;
using Xunit;

namespace Plugins.Tests
{
    public class ComRetrieverTests
    {
        [Fact]
        public void The_Acrobat_and_file_manager_retrievers_decline_another_process_without_asking_COM()
        {
            var log = new StringWriter();
            var error = Console.Error;
            Console.SetError(log);
            try
            {
                var notepad = new ApplicationInfo { ProcessName = "notepad", ProcessId = 3, WindowHandle = new IntPtr(7), WindowTitle = "report.pdf" };
                Assert.Null(new AcrobatRetreiver().GetDocument(notepad));
                Assert.Null(new FileExplorerRetriever().GetDocument(notepad));
            }
            finally
            {
                Console.SetError(error);
            }
            Assert.Equal("", log.ToString());
        }
    }
}
