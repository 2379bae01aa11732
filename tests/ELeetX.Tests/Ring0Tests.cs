/*
 * Exercises the static Ring0 wrapper on the board: CPUID, MSR reads and writes, a PCI
 * configuration read and I/O port access while it is open, fixed failure results while it is
 * closed, and the ToTask extension of a wait handle.
 */
using System.Threading;
using System.Threading.Tasks;
using MyNetLibrary.Extension;
using MyNetLibrary.WinRing0;
using Xunit;

namespace ELeetX.Tests
{
    /// <summary>Tests that use the board (Ring0 is static) run one after another.</summary>
    [CollectionDefinition("Board", DisableParallelization = true)]
    public class BoardCollection { }

    [Collection("Board")]
    public class Ring0Tests
    {
        [Fact]
        public void OpenRing0ReadsAndWritesTheDevice()
        {
            Assert.True(Ring0.Open());

            Assert.True(Ring0.CPUID(0, out _, out uint ebx, out _, out _));
            Assert.Equal(0x756E6547u, ebx); // "Genu"
            Assert.True(Ring0.Rdmsr((uint)MSRRegisters.PLATFORM_INFO, out uint eax, out _));
            // (eax >> 8) & 0xFF keeps bits 8 to 15 of the low half that the MSR read returned.
            Assert.Equal(0x25u, (eax >> 8) & 0xFF);
            Assert.True(Ring0.Wrmsr((uint)MSRRegisters.RING_RATIO_LIMIT, 0x0830, 0));
            // Reading back proves the write reached the register; the write after it leaves the
            // register at 0x082B.
            Assert.True(Ring0.Rdmsr((uint)MSRRegisters.RING_RATIO_LIMIT, out eax, out _));
            Assert.Equal(0x0830u, eax);
            Assert.True(Ring0.Wrmsr((uint)MSRRegisters.RING_RATIO_LIMIT, 0x082B, 0));

            Assert.True(Ring0.ReadPciConfig(Ring0.GetPciAddress(0, 0, 0), 0, out uint id));
            Assert.Equal(0x8086u, id & 0xFFFF);
            Assert.False(Ring0.ReadPciConfig(Ring0.GetPciAddress(0, 0, 0), 2, out _));

            Assert.True(Ring0.WriteIoPort(0x295, 0x28));
            Assert.Equal(45, Ring0.ReadIoPort(0x296));
        }

        [Fact]
        public void ClosedRing0FailsEveryRead()
        {
            // Closing first makes every call in the try meet a closed driver; the finally block
            // reopens it because Ring0 is static and shared with the other board cases.
            Ring0.Close();
            try
            {
                Assert.False(Ring0.Rdmsr((uint)MSRRegisters.PLATFORM_INFO, out uint eax, out _));
                Assert.Equal(0u, eax);
                Assert.Equal(0xFF, Ring0.ReadIoPort(0x296));
                Assert.False(Ring0.ReadMemory(0xFED15004, out _));
            }
            finally
            {
                Ring0.Open();
            }
        }

        [Fact]
        public async Task ToTaskCompletesWhenTheHandleIsSignalled()
        {
            using (var handle = new ManualResetEvent(false))
            {
                Task task = handle.ToTask();
                // The 50 ms wait shows the task is not done before the signal; after Set, WhenAny
                // against a 5 second delay must return this task, so it completed rather than
                // timed out.
                await Task.Delay(50);
                Assert.False(task.IsCompleted);
                handle.Set();
                Assert.Same(task, await Task.WhenAny(task, Task.Delay(5000)));
            }
        }
    }
}
