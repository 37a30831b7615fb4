using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using Xunit.Sdk;

// Windows Forms under Mono draws through libgdiplus, which is not safe to use from several threads at once, and
// hands a window's X events to the thread that made it: the tests run one after another (one collection), all on
// the runner's one worker thread (a test that ran on a thread pool thread once waited forever for its window to map).
[assembly: CollectionBehavior(CollectionBehavior.CollectionPerAssembly, MaxParallelThreads = 1)]
[assembly: EvroRia.Tests.NoFormsSynchronizationContext]

namespace EvroRia.Tests
{
    /// <summary>
    /// Keeps Windows Forms from installing its synchronization context on the test thread when a test creates a
    /// control: the runner would post the rest of its work there, where no message loop runs. Puts the program's data
    /// that the tests read in place before the first test.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    internal sealed class NoFormsSynchronizationContextAttribute : BeforeAfterTestAttribute
    {
        public override void Before(MethodInfo methodUnderTest)
        {
            WindowsFormsSynchronizationContext.AutoInstall = false;
            InstalledData.Install();
        }
    }
}
