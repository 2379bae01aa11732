/*
 * The memory as the view models see it: frequency, multiplier, the first populated channel and the
 * timings of a channel.
 */
using System.Collections.Generic;

namespace W999Lib.Hardware.Memory
{
    /// <summary>
    /// The main view shows CommandRate and the timings from MemoryTRCD to MemoryTRAS, so their
    /// order here matters.
    /// </summary>
    public enum PropertyName
    {
        MemoryFrequency,
        MemoryMultiplier,
        FirstChannelNumber,
        CommandRate,
        MemoryTRCD,
        MemoryTCL,
        MemoryTRP,
        MemoryTRAS,
        MemoryTRFC,
    }

    public interface IMemory
    {
        /// <summary>MemoryFrequency is in kHz; timings are those of the first channel.</summary>
        bool GetProperty(PropertyName name, out uint value);
        List<PropertyName> GetTimingPropertyNames();
        bool GetTimingProperty(uint channel, PropertyName property, out string name, out string info);
    }
}
