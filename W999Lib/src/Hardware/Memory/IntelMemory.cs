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

        /// <summary>The GB installed in a channel; 0 when it is empty or cannot be read.</summary>
        uint channelSize(uint channel) => read(0x5004 + 4 * channel, out uint dimm) ? dimm & 0x3F : 0;

        /// <summary>Installed memory in bytes, summed over the channels.</summary>
        public ulong Size
        {
            get
            {
                ulong size = 0;
                for (uint channel = 0; channel < Channels; channel++)
                    size += (ulong)channelSize(channel) << 30;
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
                        if (channelSize(channel) != 0)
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

        /// <summary>Where each timing stands in a channel's bank: register offset, shift and mask.</summary>
        static readonly Dictionary<PropertyName, (uint offset, int shift, uint mask)> Timings = new Dictionary<PropertyName, (uint, int, uint)>
        {
            { PropertyName.MemoryTRP, (0x00, 0, 0x3F) },
            { PropertyName.MemoryTRAS, (0x00, 8, 0xFF) },
            { PropertyName.MemoryTRCD, (0x04, 0, 0x3F) },
            { PropertyName.MemoryTRFC, (0x04, 8, 0x3FF) },
            { PropertyName.MemoryTCL, (0x70, 0, 0x3F) },
            { PropertyName.CommandRate, (0x88, 24, 0x1) },
        };

        bool getTiming(uint channel, PropertyName property, out uint value)
        {
            value = 0;
            if (!Timings.TryGetValue(property, out var timing) || !read(0x4000 + 0x400 * (ulong)channel + timing.offset, out uint register))
                return false;
            value = (register >> timing.shift) & timing.mask;
            if (property == PropertyName.CommandRate)
                value++;
            return true;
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
