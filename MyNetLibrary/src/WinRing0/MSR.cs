/*
 * Gives names to raw model-specific register addresses, so callers can pass a register by name
 * instead of a hex number. It also names the completion codes returned by the overclocking
 * mailbox.
 */
using MyNetLibrary.Libraries;

namespace MyNetLibrary.WinRing0
{
    // Overclocking Mailbox completion codes
    public enum OverclockingMailboxCompletionCodes
    {
        /// <summary>
        /// PASS is 0, and each other member names a reason a mailbox request reported something
        /// other than plain success.
        /// </summary>
        PASS = 0x0,
        OC_LOCKED = 0x1,
        DOMAIN_NOT_SUPPORT = 0x2,
        RATIO_EXCEEDS_LIMITS = 0x3,
        VOLTAGE_EXCEEDS_LIMITS = 0x4,
        DOMAIN_NOT_SUPPORT_OK = 0x5
    }

    // Model-specific registers (MSRs)
    public enum MSRRegisters
    {
        /// <summary>
        /// These numbers are register addresses, not bit masks or field values.
        /// </summary>
        CORE_THREAD_COUNT = 0x00000035,
        PLATFORM_INFO = 0x000000CE,
        /// <summary>
        /// Replies from this register are interpreted with OverclockingMailboxCompletionCodes.
        /// </summary>
        OVERCLOCKING_MAILBOX = 0x00000150,
        FLEX_RATIO = 0x00000194,
        IA32_PERF_STATUS = 0x00000198,
        IA32_PERF_CTL = 0x00000199,
        IA32_THERM_STATUS_MSR = 0x0000019C,
        IA32_MISC_ENABLE = 0x000001A0,
        IA32_TEMPERATURE_TARGET = 0x000001A2,
        TURBO_RATIO_LIMIT = 0x000001AD,
        /// <summary>
        /// The three turbo ratio limit registers sit at consecutive addresses.
        /// </summary>
        TURBO_RATIO_LIMIT1 = 0x000001AE,
        TURBO_RATIO_LIMIT2 = 0x000001AF,
        IA32_PACKAGE_THERM_STATUS = 0x000001B1,
        POWER_CTL = 0x000001FC,
        VR_CURRENT_CONFIG = 0x00000601,
        PACKAGE_POWER_SKU_UNIT = 0x00000606,
        PACKAGE_POWER_LIMIT = 0x00000610,
        PKG_ENERY_STATUS = 0x00000611,
        PACKAGE_POWER_SKU = 0x00000614,
        DRAM_ENERGY_STATUS = 0x00000619,
        RING_RATIO_LIMIT = 0x00000620,
        RING_PERF_STATUS = 0x00000621,
        PP0_ENERY_STATUS = 0x00000639,
        PP1_ENERY_STATUS = 0x00000641,
        IA_PERF_LIMIT_REASONS = 0x0000064F,
    }
}
