using MyNetLibrary.Libraries;

namespace MyNetLibrary.WinRing0
{
    // PCI Configuration Space
    public enum PCIConfigurationSpaceRegisters : int
    {
        // Standard Configuration Registers
        VendorID = 0x00,
        DeviceID = 0x02,
        RevisionID = 0x08,

        // PCI-to-PCI Bridge Configuration Registers
        SecondaryBusNumber = 0x19,

        // Standard Configuration Registers
        CapabilityPointer = 0x34,

        // MCHBAR (Intel)
        MCHBAR = 0x48
    }

    // Class code (Offset 0x08)
    public enum ClassCodeRegisters
    {
        /// <summary>
        /// Class code values are the three bytes base class, subclass and programming interface,
        /// read from offset 0x09 upward.
        /// </summary>
        VGA_COMPATIBLE_CONTROLLER = 0x030000,
        PCI_TO_PCI_BRIDGE = 0x060400,
        /// <summary>
        /// Interface 0x01 marks the subtractive-decode variant, so this equals 0x060401.
        /// </summary>
        PCI_TO_PCI_BRIDGE_SUBTRACTIVE_DECODE = (PCI_TO_PCI_BRIDGE + 0x01),
    }

    // Capability structure ID
    public enum CapabilityStructureID
    {
        // PCI Express
        PCI_Express = 0x10,
    }
}
