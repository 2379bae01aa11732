/*
 * Static access to the WinRing0 driver library: CPUID, model-specific registers, PCI configuration
 * space, I/O ports and physical memory. Every call fails (false, or 0xFF for a port read) while the
 * library is not open.
 */
using System;
using System.Runtime.InteropServices;

namespace MyNetLibrary.WinRing0
{
    /// <summary>
    /// Every public member runs under _lock. IsOpen is tested inside the same lock as the native
    /// call, so Close cannot slip in between the test and the call.
    /// </summary>
    public static class Ring0
    {
        /// <summary>
        /// Every DllImport below binds to this library at its first call, not at load time. That is
        /// why Open catches load and entry-point failures around InitializeOls.
        /// </summary>
        const string DllName = "WinRing0x64.dll";

        [DllImport(DllName)] static extern int InitializeOls();
        [DllImport(DllName)] static extern void DeinitializeOls();
        [DllImport(DllName)] static extern int Cpuid(uint index, out uint eax, out uint ebx, out uint ecx, out uint edx);
        /// <summary>
        /// The Native prefix with an explicit EntryPoint leaves the exported names free for the
        /// public wrappers Rdmsr and Wrmsr.
        /// </summary>
        [DllImport(DllName, EntryPoint = "Rdmsr")] static extern int NativeRdmsr(uint index, out uint eax, out uint edx);
        [DllImport(DllName, EntryPoint = "Wrmsr")] static extern int NativeWrmsr(uint index, uint eax, uint edx);
        [DllImport(DllName, EntryPoint = "ReadIoPortByte")] static extern byte NativeReadIoPortByte(ushort port);
        [DllImport(DllName, EntryPoint = "WriteIoPortByte")] static extern void NativeWriteIoPortByte(ushort port, byte value);
        [DllImport(DllName, EntryPoint = "ReadPciConfigDwordEx")] static extern int NativeReadPciConfigDword(uint address, uint register, out uint value);
        [DllImport(DllName, EntryPoint = "WritePciConfigDwordEx")] static extern int NativeWritePciConfigDword(uint address, uint register, uint value);
        [DllImport(DllName, EntryPoint = "ReadPhysicalMemory")] static extern uint NativeReadPhysicalMemory(UIntPtr address, out uint buffer, uint count, uint unitSize);

        /// <summary>
        /// Shared by every member, including Open and Close, so native calls never overlap.
        /// </summary>
        static readonly object _lock = new object();

        /// <summary>
        /// Only Open and Close set this, both under _lock.
        /// </summary>
        public static bool IsOpen { get; private set; }

        /// <summary>
        /// Loads and initializes the driver; a missing library leaves Ring0 closed.
        /// </summary>
        public static bool Open()
        {
            lock (_lock)
            {
                // A second Open is a no-op that returns true, so InitializeOls runs once per open.
                if (IsOpen)
                    return true;
                // A missing DLL, a missing export or a DLL of the wrong bitness
                // (BadImageFormatException) leaves Ring0 closed. Any other exception reaches the
                // caller.
                try
                {
                    IsOpen = InitializeOls() != 0;
                }
                catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException || e is BadImageFormatException)
                {
                    IsOpen = false;
                }
                return IsOpen;
            }
        }

        public static void Close()
        {
            lock (_lock)
            {
                // DeinitializeOls runs only after a successful Open, so Close on a closed Ring0
                // only keeps IsOpen false.
                if (IsOpen)
                    DeinitializeOls();
                IsOpen = false;
            }
        }

        public static bool CPUID(uint index, out uint eax, out uint ebx, out uint ecx, out uint edx)
        {
            // The outputs are zeroed first, so a closed Ring0 returns false with all four
            // registers 0.
            eax = ebx = ecx = edx = 0;
            lock (_lock)
                return IsOpen && Cpuid(index, out eax, out ebx, out ecx, out edx) != 0;
        }

        public static bool Rdmsr(uint index, out uint eax, out uint edx)
        {
            eax = edx = 0;
            lock (_lock)
                return IsOpen && NativeRdmsr(index, out eax, out edx) != 0;
        }

        public static bool Wrmsr(uint index, uint eax, uint edx)
        {
            lock (_lock)
                return IsOpen && NativeWrmsr(index, eax, edx) != 0;
        }

        public static byte ReadIoPort(ushort port)
        {
            // A closed Ring0 reads 0xFF, the same value a port could also return, so the result
            // cannot tell the two apart.
            lock (_lock)
                return IsOpen ? NativeReadIoPortByte(port) : (byte)0xFF;
        }

        public static bool WriteIoPort(ushort port, byte value)
        {
            lock (_lock)
            {
                // The native write reports nothing, so true means only that Ring0 was open.
                if (IsOpen)
                    NativeWriteIoPortByte(port, value);
                return IsOpen;
            }
        }

        /// <summary>
        /// Bus, device and function packed as WinRing0 expects: bus 8 bits, device 5, function 3.
        /// </summary>
        public static uint GetPciAddress(byte bus, byte device, byte function)
        {
            // Device is masked to 5 bits and function to 3, so out-of-range values wrap instead of
            // spilling into the next field. Example: bus 1, device 0x1F, function 3 gives 0x100 |
            // 0xF8 | 3 = 0x1FB.
            return (uint)(bus << 8 | (device & 0x1F) << 3 | (function & 0x07));
        }

        public static bool ReadPciConfig(uint pciAddress, uint regAddress, out uint value)
        {
            value = 0;
            // Register offsets must be dword aligned. An offset such as 0x42 returns false with
            // value 0 before the lock is taken.
            if ((regAddress & 3) != 0)
                return false;
            lock (_lock)
                return IsOpen && NativeReadPciConfigDword(pciAddress, regAddress, out value) != 0;
        }

        public static bool WritePciConfig(uint pciAddress, uint regAddress, uint value)
        {
            // The same alignment rule as ReadPciConfig holds for writes.
            if ((regAddress & 3) != 0)
                return false;
            lock (_lock)
                return IsOpen && NativeWritePciConfigDword(pciAddress, regAddress, value) != 0;
        }

        /// <summary>
        /// Reads one dword of physical memory, such as a memory controller register behind MCHBAR.
        /// </summary>
        public static bool ReadMemory(ulong address, out uint value)
        {
            value = 0;
            // This asks for one unit of 4 bytes and counts the read as done only when the native
            // call returns 4. Value stays 0 when Ring0 is closed.
            lock (_lock)
                return IsOpen && NativeReadPhysicalMemory((UIntPtr)address, out value, 1, 4) == 4;
        }
    }
}
