/*
 * The overclocking mailbox (MSR 0x150): a request goes out in EDX (run bit 31, domain in bits 15:8,
 * command in bits 7:0) with its data in EAX; the answer comes back in EAX with the completion code
 * in EDX.
 */
using MyNetLibrary.WinRing0;

namespace W999Lib.Hardware.CPU
{
    public static class OCMailbox
    {
        public const uint ReadCapability = 0x01;
        public const uint ReadVoltageFrequency = 0x10;
        public const uint WriteVoltageFrequency = 0x11;

        public const uint DomainCore = 0, DomainRing = 2, DomainSystemAgent = 3;

        /// <summary>
        /// Runs one request; null when Ring0 could not reach the mailbox, else its completion code.
        /// </summary>
        public static OverclockingMailboxCompletionCodes? Request(uint command, uint domain, uint data, out uint result)
        {
            result = 0;
            const uint mailbox = (uint)MSRRegisters.OVERCLOCKING_MAILBOX;
            if (!Ring0.Wrmsr(mailbox, data, 0x80000000u | domain << 8 | command)
                || !Ring0.Rdmsr(mailbox, out result, out uint code))
                return null;
            return (OverclockingMailboxCompletionCodes)(code & 0xFF);
        }
    }
}
