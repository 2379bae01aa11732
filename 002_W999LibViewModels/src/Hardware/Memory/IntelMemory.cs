/*
 * The memory controller behind MCHBAR (host bridge 0:0.0, register 0x48): the DIMM sizes per
 * channel (MAD_DIMM, MCHBAR + 0x5004 + 4 * channel, GB in bits 5:0), the memory clock ratio
 * (MCHBAR + 0x5E04, bits 7:0, in 133.33 MHz steps of the data rate) and each channel's timing
 * registers at MCHBAR + 0x4000 + 0x400 * channel: tRP bits 5:0 and tRAS bits 15:8 at +0x00, tRCD bits
 * 5:0 and tRFC bits 17:8 at +0x04, tCL bits 5:0 at +0x70, and 2T command rate at bit 24 of +0x88.
 */
using System.Collections.Generic;
using MyNetLibrary.WinRing0;

namespace W999Lib.Hardware.Memory
{
    public class IntelMemory : IMemory
    {
        const int Channels = 2;
        readonly ulong _mchbar;
        readonly float _busClock;

        public IntelMemory(float busClock)
        {
            _busClock = busClock;
            uint pci = Ring0.GetPciAddress(0, 0, 0);
            Ring0.ReadPciConfig(pci, (uint)PCIConfigurationSpaceRegisters.MCHBAR, out uint low);
            Ring0.ReadPciConfig(pci, (uint)PCIConfigurationSpaceRegisters.MCHBAR + 4, out uint high);
            if ((low & 1) != 0)
                _mchbar = ((ulong)high << 32 | low) & ~0x7FFFul;
        }

        bool read(ulong offset, out uint value)
        {
            value = 0;
            return _mchbar != 0 && Ring0.ReadMemory(_mchbar + offset, out value);
        }

        /// <summary>Installed memory in bytes, summed over the channels.</summary>
        public ulong Size
        {
            get
            {
                ulong size = 0;
                for (uint channel = 0; channel < Channels; channel++)
                    if (read(0x5004 + 4 * channel, out uint dimm))
                        size += (ulong)(dimm & 0x3F) << 30;
                return size;
            }
        }

        public bool GetProperty(PropertyName name, out uint value)
        {
            value = 0;
            switch (name)
            {
                case PropertyName.MemoryFrequency:
                    if (!read(0x5E04, out uint ratio) || (ratio & 0xFF) == 0)
                        return false;
                    value = (ratio & 0xFF) * 200000 / 3;
                    return true;
                case PropertyName.MemoryMultiplier:
                    if (!GetProperty(PropertyName.MemoryFrequency, out uint frequency))
                        return false;
                    value = (uint)(frequency / (_busClock * 1000) + 0.5f);
                    return true;
                case PropertyName.FirstChannelNumber:
                    for (uint channel = 0; channel < Channels; channel++)
                    {
                        if (read(0x5004 + 4 * channel, out uint dimm) && (dimm & 0x3F) != 0)
                        {
                            value = channel;
                            return true;
                        }
                    }
                    return false;
                default:
                    return GetProperty(PropertyName.FirstChannelNumber, out uint first) && getTiming(first, name, out value);
            }
        }

        public List<PropertyName> GetTimingPropertyNames()
        {
            return new List<PropertyName>
            {
                PropertyName.MemoryTCL, PropertyName.MemoryTRCD, PropertyName.MemoryTRP,
                PropertyName.MemoryTRAS, PropertyName.CommandRate, PropertyName.MemoryTRFC,
            };
        }

        bool getTiming(uint channel, PropertyName property, out uint value)
        {
            value = 0;
            ulong bank = 0x4000 + 0x400 * (ulong)channel;
            uint register;
            switch (property)
            {
                case PropertyName.MemoryTRP:
                    if (!read(bank, out register)) return false;
                    value = register & 0x3F;
                    return true;
                case PropertyName.MemoryTRAS:
                    if (!read(bank, out register)) return false;
                    value = (register >> 8) & 0xFF;
                    return true;
                case PropertyName.MemoryTRCD:
                    if (!read(bank + 0x04, out register)) return false;
                    value = register & 0x3F;
                    return true;
                case PropertyName.MemoryTRFC:
                    if (!read(bank + 0x04, out register)) return false;
                    value = (register >> 8) & 0x3FF;
                    return true;
                case PropertyName.MemoryTCL:
                    if (!read(bank + 0x70, out register)) return false;
                    value = register & 0x3F;
                    return true;
                case PropertyName.CommandRate:
                    if (!read(bank + 0x88, out register)) return false;
                    value = (register >> 24 & 1) + 1;
                    return true;
            }
            return false;
        }

        public bool GetTimingProperty(uint channel, PropertyName property, out string name, out string info)
        {
            name = property == PropertyName.CommandRate ? "Command Rate" : "t" + property.ToString().Substring("MemoryT".Length);
            info = null;
            if (channel >= Channels || !getTiming(channel, property, out uint value))
                return false;
            info = property == PropertyName.CommandRate ? value + "T" : value.ToString();
            return true;
        }
    }
}
